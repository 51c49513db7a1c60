/*
 * Holds a colour as four integer channels, set either directly or from 0–1 floats scaled by 255,
 * and compares two colours exactly or within a per-channel tolerance.
 */
using UnityEngine;

public struct RGBColor {
	int r;
	int g;
	int b;
	int a;
	
	string str;
	
	public RGBColor(int rr, int gg, int bb, int aa){
		r = 0;
		g = 0;
		b = 0;
		a = 0;
		str = string.Empty;
		
		SetColorInt(rr, gg, bb, aa);
	}
	
	public RGBColor(float rr, float gg, float bb, float aa){
		r = 0;
		g = 0;
		b = 0;
		a = 0;
		str = string.Empty;
		
		SetColorFloat(rr, gg, bb, aa);
	}
	
	public void SetColorInt(int rr, int gg, int bb, int aa){
		r = rr;
		g = gg;
		b = bb;
		a = aa;
	}
	
	/// <summary>
	/// Scales each 0–1 channel to the 0–255 range through Util.Int; for example 0.5 becomes
	/// Util.Int(127.5).
	/// </summary>
	public void SetColorFloat(float rr, float gg, float bb, float aa){
		r = Util.Int(rr * 255.0f);
		g = Util.Int(gg * 255.0f);
		b = Util.Int(bb * 255.0f);
		a = Util.Int(aa * 255.0f);
	}
	
	public void SetColorFromColor(Color clr){
		SetColorFloat(clr.r, clr.g, clr.b, clr.a);
	}
	
	public string ToString(){
		str = "R=" + r + " G=" + g + " B=" + b + " A=" + a;
		return str;
	}
	
	public bool IsEqualTo(RGBColor col){
		if (col.r == r && col.g == g && col.b == b && col.a == a){
			return true;
		}
		return false;
	}
	
	// added to help correct things that aren't exact
	public bool IsCloseTo(RGBColor col, int within){
		// Every channel must fall inside the inclusive band; with within 2 and r 100, col.r from
		// 98 to 102 passes.
		if (col.r >= r - within && col.r <= r + within &&
			col.g >= g - within && col.g <= g + within &&
			col.b >= b - within && col.b <= b + within &&
			col.a >= a - within && col.a <= a + within
		){
			return true;
		}
		return false;
	}
}
