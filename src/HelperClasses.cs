/*
 * Evaluates curves in 3D: quadratic and cubic Beziers from fixed control points, and a Catmull-Rom
 * spline through a point array. Each offers Interp for the position at t, Velocity for its
 * derivative, and GizmoDraw, which draws a polyline plus a blue velocity line at t using Unity's
 * Gizmos. CRSpline can also return a copy with self-crossing loops cut out.
 */
using UnityEngine;
using System.Collections.Generic;
//QuadBez is a quadratic Bezier curve, which takes three points : start,  ctrl, end.

[System.Serializable]
public class QuadBez {
	public Vector3 st;
	public Vector3 en;
	public Vector3 ctrl;
	
	public QuadBez(Vector3 st,Vector3 en,Vector3 ctrl)
	{ 
		this.st = st; this.en = en; this.ctrl = ctrl;
	}
	
	public Vector3 Interp(float t) {
		float it = 1.0f - t;
		// t=0 gives st, t=1 gives en, and t=0.5 gives 0.25st+0.5ctrl+0.25en; t outside 0..1
		// extrapolates.
		return it*it*st + 2*it*t*ctrl + t*t*en;
	}
	
	public Vector3 Velocity(float t) {
		// Derivative of Interp in t: at t=0 it is 2(ctrl-st), and at t=1 it is 2(en-ctrl).
		return (2*st - 4*ctrl + 2*en)*t + 2*ctrl - 2*st;	
	}
	
	public void GizmoDraw(float t) {
		Gizmos.color = Color.red;
		Gizmos.DrawLine(st,ctrl);
		Gizmos.DrawLine(ctrl,en);
		Gizmos.color = Color.white;
		Vector3 lst = st;
		for(int i=1; i<=20; ++i) {
			float t2 = ((float)i)/20f;
			Vector3 pt = Interp(t2);
			Gizmos.DrawLine(pt,lst);
			lst = pt;
		}
		Gizmos.color = Color.blue;
		Vector3 sp = Interp (t);
		Gizmos.DrawLine(sp,sp+Velocity (t));
	}
	
	
	
}

//CubicBez is cubic Bezier curve which takes 4 different points.
[System.Serializable]
public class CubicBez {
	public Vector3 st;
	public Vector3 en;
	public Vector3 ctrl1;
	public Vector3 ctrl2;
	
	public CubicBez(Vector3 st,Vector3 en,Vector3 ctrl1,Vector3 ctrl2)
	{ 
		this.st = st; this.en = en; this.ctrl1 = ctrl1; this.ctrl2 = ctrl2;
	}
	
	public Vector3 Interp(float t) {
		float it = 1.0f - t;
		return it*it*it*st + 3*it*it*t*ctrl1 + 3*it*t*t*ctrl2 + t*t*t*en;
	}
	
	public Vector3 Velocity(float t) {
		// Derivative of the cubic in t: at t=0 it reduces to 3(ctrl1-st), and at t=1 to
		// 3(en-ctrl2).
		return (-3*st + 9*ctrl1 - 9*ctrl2 + 3*en) * t*t + (6*st - 12*ctrl1 + 6*ctrl2) * t + (-3*st + 3*ctrl1);	
	}
	
	public void GizmoDraw(float t) {
		Gizmos.color = Color.red;
		Gizmos.DrawLine(st,ctrl1);
		Gizmos.DrawLine(ctrl2,en);
		Gizmos.color = Color.white;
		Vector3 lst = st;
		for(int i=1; i<=20; ++i) {
			float t2 = ((float)i)/20f;
			Vector3 pt = Interp(t2);
			Gizmos.DrawLine(pt,lst);
			lst = pt;
		}
		Gizmos.color = Color.blue;
		Vector3 sp = Interp (t);
		Gizmos.DrawLine(sp,sp+Velocity (t));
	}
	
	
	
}

// CRSpline uses catmull-rom spline as a curve mode [which passes all points on waypoints]
//It also has a method to remove self intersection if there is any
[System.Serializable]
public class CRSpline {
	
	//Collection of points
	public Vector3[] pts;
	
	private float fSteps = 100f;
	
	public CRSpline(params Vector3[] pts) {
		this.pts = new Vector3[pts.Length];
		for(int i=0;i<pts.Length;++i)
			this.pts[i] = pts[i];
	}
	
    
	/// <summary>
	/// Works in XY only: z is ignored and the result's z is 0. Returns Vector3.zero when segments
	/// p1-p2 and p3-p4 do not cross.
	/// </summary>
	private Vector3 FindIntersection(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4)
    {
		float ub;
		float denominator;
		float vx;
		float vy;
		float ux;
		float uy;
		float wx;
		float wy;
		float numerator1;
		float numerator2;
		
		vx = (p2.x - p1.x);
		vy = (p2.y - p1.y);
		ux = (p4.x - p3.x);
		uy = (p4.y - p3.y);
		wx = (p1.x - p3.x);
		wy = (p1.y - p3.y);
		denominator = uy * vx - ux * vy;
		float len1=Mathf.Sqrt(vx * vx + vy * vy);
		float len2=Mathf.Sqrt(ux * ux + uy * uy);
		numerator1 = vx * ux + vy * uy;
		// For a zero-length segment this is 0/0, NaN, which fails the ==1 test, so the denominator
		// check is what catches that case.
		float cos1 = numerator1 / (len1 * len2);
		if(Mathf.Abs(cos1)==1 || denominator==0)//parallel lines or a zero-length segment have no intersection point
			return Vector3.zero;        
		Vector3 poi = new Vector3(0.0f, 0.0f, 0.0f);
		numerator2 = ux * wy - uy * wx;
		ub = numerator2 / denominator;
		poi.x = p1.x + (ub * vx);
		poi.y = p1.y + (ub * vy);
		//check whether the intersection point is in the line p1 to p2
		vx=poi.x-p1.x;
		ux=poi.x-p2.x;
		vy=poi.y-p1.y;
		uy=poi.y-p2.y;
		float distance1 = Mathf.Sqrt(vx * vx + vy * vy) + Mathf.Sqrt(ux * ux + uy * uy);
		//check whether the intersection point is in the line p3 to p4
		vx=poi.x-p3.x;
		ux=poi.x-p4.x;
		vy=poi.y-p3.y;
		uy=poi.y-p4.y;
		float distance2 = Mathf.Sqrt(vx * vx + vy * vy) + Mathf.Sqrt(ux * ux + uy * uy);
		// A point is on a segment when its distances to both ends sum to the segment length within
		// 0.01. On (0,0)-(2,0), the point (1,0) sums to 2 and passes, while (3,0) sums to 4 and
		// fails.
		if((Mathf.Abs(len1 - distance1)>0.01) || (Mathf.Abs(len2 - distance2)>0.01))
			return Vector3.zero;
		else
			return poi;        
    }
    //Remove self intersections
	public CRSpline RemoveLoopsFromSpline(CRSpline spline)
    {
        List<Vector3> particlePoints = new List<Vector3>();
        Vector3 poi;
        bool hasloop;
        for (int i = 0; i < spline.pts.Length - 1; i++)
        {
            hasloop = false;
            for (int j = i + 2; j < spline.pts.Length - 1; j++)
            {
				poi = FindIntersection(spline.pts[i], spline.pts[i + 1], spline.pts[j], spline.pts[j + 1]);
                if (poi != Vector3.zero)
                {
                    hasloop = true;
                    particlePoints.Add(spline.pts[i]);
                    particlePoints.Add(poi);
                    i = j;
                    break;
                }
            }
            if (!hasloop)
                particlePoints.Add(spline.pts[i]);
        }//for loop "i" end
        particlePoints.Add(spline.pts[spline.pts.Length - 1]);//add last particle of the spline
		return new CRSpline(particlePoints.ToArray());
    }
    
	//Catmull-Rom approximation, for Interpolation
	public Vector3 Interp(float t) {
		int numSections = pts.Length - 3;
		int currPt = Mathf.Min(Mathf.FloorToInt(t*numSections), numSections-1);
		float u = t*numSections - currPt;
		Vector3 a = pts[currPt];
		Vector3 b = pts[currPt+1];
		Vector3 c = pts[currPt+2];
		Vector3 d = pts[currPt+3];	
		return .5f * (
			(-a + 3f*b - 3f*c + d) * (u*u*u)
			+ (2f*a - 5f*b + 4f*c - d) * (u*u)
			+ (-a + c) * u
			+ 2f*b);
	}
	//For velocity
	public Vector3 Velocity(float t) {
		// The result is the derivative with respect to the local u, not t; multiply by numSections
		// to get the rate per unit t.
		int numSections = pts.Length - 3;
		int currPt = Mathf.Min(Mathf.FloorToInt(t*numSections), numSections-1);
		float u = t*numSections - currPt;
		Vector3 a = pts[currPt];
		Vector3 b = pts[currPt+1];
		Vector3 c = pts[currPt+2];
		Vector3 d = pts[currPt+3];	
	    return 1.5f * (-a + 3f*b - 3f*c + d) * (u * u) 
					+ (2f*a - 5f*b + 4f*c - d) * u 
					+ .5f * c - .5f * a;
	
	}
	
	public void GizmoDraw(float t,Color clr) {
		if(pts.Length<4) return;
		Gizmos.color = clr;
		Vector3 lst = Interp(0);
		for(int i=1;i<=fSteps; ++i) {
			float t2 = ((float)i) / fSteps;
			Vector3 pt = Interp(t2);
			Gizmos.DrawLine(pt,lst);
			lst = pt;	
		}
		Gizmos.color = Color.blue;
		Vector3 sp = Interp(t);
		Gizmos.DrawLine(sp,sp+Velocity (t));
	}
}
