/*
 * Wraps one sprite drawn by a SpriteManager: Init supplies Main and the manager, then CreateSprite
 * spawns a transform from main.prefab, registers it with the manager and records its atlas and
 * screen rectangles. Screen positions are kept top-left based while the transform sits at the
 * sprite centre with y measured up from the bottom, so moves convert between the two and rebuild
 * mouseRect and screenRect. Each colour method starts from clrOriginal, and DestroySprite releases
 * both the manager sprite and the game object.
 */
using UnityEngine;
using System.Collections;

public class SpriteObject {
	public Main main;
	public SpriteManager sm;
	public Transform trnMain;
	public Sprite sprMain;
	
	public string sName;
	public int texWidth;
	public int screenWidth;
	public int texHeight;
	public int screenHeight;
	
	public int texX;
	public int texY;
	public int screenX;
	public int screenY;
	public int zorder;
	public Rect mouseRect;
	public Rect screenRect;
	
	public int iConvertX;
	public int iConvertY;	// texture coords are based from the bottom/left corner of the image, not the top/left corner
	public int iConvertScreenX;
	public int iConvertScreenY;	// screen coords are based from the bottom/left corner of the screen, not the top/left corner
	public Color clrOriginal;
	public int tag;

	private int ax;
	private int ay;
	
	/// <summary>
	/// Fraction remembered by IncreaseMouseRect so UpdateRects can reapply the enlarged hit area
	/// after a move.
	/// </summary>
	private float mouseRectIncrease;
	
	private Color clrNew;
	
	public bool hidden;
	

	// Use this for initialization
	public SpriteObject () {

	}
	
	/// <summary>
	/// Must run before CreateSprite, which reads main and calls sm.
	/// </summary>
	public void Init(Main csMain, SpriteManager smManager) {
		main = csMain;
		sm = smManager;
	}
		
	public void CreateSprite(string strName, int iScreenWidth, int iScreenHeight, int iTexX, int iTexY, int iScreenX, int iScreenY, int iZOrder){
		CreateSprite(strName, iScreenWidth, iScreenHeight, iTexX, iTexY, iScreenX, iScreenY, iZOrder, iScreenWidth, iScreenHeight);
	}
		
	/// <summary>
	/// The shorter overload passes the screen size as the texture size, so the atlas region and the
	/// on-screen size match.
	/// </summary>
	public void CreateSprite(string strName, int iScreenWidth, int iScreenHeight, int iTexX, int iTexY, int iScreenX, int iScreenY, int iZOrder, int iTexWidth, int iTexHeight){
		sName  		= strName;
		texWidth 	= iTexWidth;
		texHeight 	= iTexHeight;
		screenWidth 	= iScreenWidth;
		screenHeight	= iScreenHeight;
		texX 		= iTexX;
		texY 		= iTexY;	
		screenX 	= iScreenX;
		screenY 	= iScreenY;
		zorder 		= iZOrder;
		
		// add half the width of the sprite to x
		// add half the height of the sprite to y
		iConvertScreenX = (screenWidth / 2) + iScreenX;
		// The transform sits at the sprite centre with y up from the bottom; if main.screenHeight
		// were 320, a 46-high sprite at screenY 2 gets centre y 320 - (23 + 2) = 295.
		iConvertScreenY = main.screenHeight - ((screenHeight / 2) + iScreenY);
		
		// texture coords are based from the bottom/left corner of the image, not the top/left corner
		iConvertX = texX;
		iConvertY = texY + texHeight;

		// mouseRect flips y to a bottom-left origin to match the centre math above, so the same
		// sprite gets y 320 - 2 - 46 = 272, while screenRect keeps the top-left values.
		mouseRect = new Rect(screenX, main.screenHeight - screenY - screenHeight, screenWidth, screenHeight);
		screenRect = new Rect(screenX, screenY, screenWidth, screenHeight);
		
		trnMain = (Transform)Object.Instantiate(main.prefab, new Vector3((float)iConvertScreenX, (float)iConvertScreenY, 0.0f), Quaternion.identity);
		trnMain.name = "so_trn_" + sName;
		trnMain.parent = main.trnSpriteParent;
	
		// make sure there's only one spritemanager per atlas, not one per sprite
		sprMain = sm.AddSprite(trnMain.gameObject, screenWidth, screenHeight, iConvertX, iConvertY, texWidth, texHeight, false);
		sprMain.drawLayer = zorder;
		
		clrOriginal = sprMain.color;
	}
	
	
	/// <summary>
	/// Grows the hit area by percent of the size on every side; with width 174 and 0.1, ax is
	/// Util.Int(17.4) and the rect widens by twice that.
	/// </summary>
	public void IncreaseMouseRect(float percent){
		mouseRectIncrease = percent;
		ax = Util.Int((float)screenWidth * percent);
		ay = Util.Int((float)screenHeight * percent);
		mouseRect = new Rect(screenX - ax, main.screenHeight - screenY - screenHeight - ay, screenWidth + (ax * 2), screenHeight + (ay * 2));
	}
	
	/// <summary>
	/// The width margin is not stored in mouseRectIncrease, so the next UpdateRects rebuilds the
	/// rect without it.
	/// </summary>
	public void IncreaseMouseRectWidth(float percent){
		ax = Util.Int((float)screenWidth * percent);
		mouseRect = new Rect(screenX - ax, main.screenHeight - screenY - screenHeight, screenWidth + (ax * 2), screenHeight);
	}
	
	/// <summary>
	/// Scales the channels of clrOriginal, not of the current colour, so repeated calls do not
	/// compound; fc 0.5 turns r 0.6 into 0.9. Alpha changes only when fa is non-zero.
	/// </summary>
	public void AddColor(float fc, float fa){
		clrNew = clrOriginal;
		clrNew.r += (clrNew.r * fc);
		clrNew.g += (clrNew.g * fc);
		clrNew.b += (clrNew.b * fc);
		if (fa != 0.0f){
			clrNew.a += clrNew.a * fa;
		}
		sprMain.SetColor(clrNew);
	}
	
	public void RemoveColor(float fc, float fa){
		clrNew = clrOriginal;
		clrNew.r -= (clrNew.r * fc);
		clrNew.g -= (clrNew.g * fc);
		clrNew.b -= (clrNew.b * fc);
		if (fa != 0.0f){
			clrNew.a -= clrNew.a * fa;
		}
		sprMain.SetColor(clrNew);
	}
	
	public void RemoveColor(float fc){
		RemoveColor(fc, 0.0f);
	}
	
	/// <summary>
	/// fc 1.0 drives alpha to zero; with bSave the faded colour becomes clrOriginal, so later
	/// ResetColor or AddColor start from the transparent colour.
	/// </summary>
	public void RemoveAlpha(float fc, bool bSave){
		clrNew = clrOriginal;
		clrNew.a -= (clrNew.a * fc);
		if (bSave){
			clrOriginal = clrNew;
		}
		sprMain.SetColor(clrNew);
	}
	
	public void UpdateRects(){
		mouseRect = new Rect(screenX, main.screenHeight - screenY - screenHeight, screenWidth, screenHeight);
		screenRect = new Rect(screenX, screenY, screenWidth, screenHeight);
		if (mouseRectIncrease != 0.0f){
			IncreaseMouseRect(mouseRectIncrease);
		}
	}
	
	public void MoveXYScreenInt(float fx, float fy, bool bTransform){
		MoveXYScreen((int)fx, (int)fy, bTransform);
	}
	public void MoveXScreenInt(float fx, bool bTransform){
		MoveXYScreenInt(fx, screenY, bTransform);
	}
	public void MoveXScreen(float fx, bool bTransform){
		MoveXYScreen(fx, screenY, bTransform);
	}
	/// <summary>
	/// fx and fy are the top-left corner with y down; the transform gets the centre, using the
	/// sprite's current drawn width and height, with y flipped against main.screenHeight.
	/// </summary>
	public void MoveXYScreen(float fx, float fy, bool bTransform){	// from just a top left screen position
		screenX = (int)fx;
		screenY = (int)fy;
		UpdateRects();
		trnMain.position = new Vector3(fx + (sprMain.width / 2.0f), main.screenHeight - fy - (sprMain.height / 2.0f), trnMain.position.z);
		if (bTransform) sprMain.Transform();
	}
	
	/// <summary>
	/// Inverse of the MoveXYScreen conversion, reading the transform back into top-left screenX and
	/// screenY; the rects are not rebuilt here.
	/// </summary>
	public void UpdateScreenCoords(){
		screenX = Util.Int( trnMain.position.x - (sprMain.width / 2.0f) );
		screenY = Util.Int( main.screenHeight - trnMain.position.y - (sprMain.height / 2.0f) );
	}
	
	
	
	
	// this is to move the position on the screen
	public void MoveXY(float fx, float fy, bool bTransform){
		// fx and fy are centre coordinates in transform space with y up; screenX and screenY are
		// derived back to top-left form before the rects are rebuilt.
		trnMain.position = new Vector3(fx, fy, trnMain.position.z);
		screenX = Util.Int( fx - (sprMain.width / 2.0f) );
		screenY = Util.Int( main.screenHeight - fy - (sprMain.height / 2.0f) );
		UpdateRects();
		if (bTransform) sprMain.Transform();
	}
	
	public void MoveXYInt(float fx, float fy, bool bTransform){
		MoveXY((int)fx, (int)fy, bTransform);
	}
	public void MoveXInt(float fx, bool bTransform){
		MoveXYInt(fx, trnMain.position.y, bTransform);
	}
	public void MoveYInt(float fy, bool bTransform){
		MoveXYInt(trnMain.position.x, fy, bTransform);
	}
	
	public void MoveX(float fx, bool bTransform){
		MoveXY(fx, trnMain.position.y, bTransform);
	}
	public void MoveY(float fy, bool bTransform){
		MoveXY(trnMain.position.x, fy, bTransform);
	}
	
	public void ResetColor(){
		sprMain.SetColor(clrOriginal);
	}
	
	public void ScaleXY(float fx, float fy){
		trnMain.localScale = new Vector3(fx, fy, trnMain.localScale.z);
	}
	public void ScaleX(float fx){
		trnMain.localScale = new Vector3(fx, trnMain.localScale.y, trnMain.localScale.z);
	}
	public void ScaleY(float fy){
		trnMain.localScale = new Vector3(trnMain.localScale.x, fy, trnMain.localScale.z);
	}
	
	public void Rotate(float fr, bool bTransform){
		// clear everything but z-axis
		trnMain.rotation = new Quaternion(trnMain.rotation.x, trnMain.rotation.y, 0.0f, trnMain.rotation.w);
		trnMain.Rotate(new Vector3(0.0f, 0.0f, fr));
		if (bTransform) sprMain.Transform();
	}
	public void RotateX(float fr, bool bTransform){
		// clear everything but x-axis
		trnMain.rotation = new Quaternion(0.0f, trnMain.rotation.y, trnMain.rotation.z, trnMain.rotation.w);
		trnMain.Rotate(new Vector3(fr, 0.0f, 0.0f));
		if (bTransform) sprMain.Transform();
	}
	public void RotateY(float fr, bool bTransform){
		// clear everything but y-axis
		trnMain.rotation = new Quaternion(trnMain.rotation.x, 0.0f, trnMain.rotation.z, trnMain.rotation.w);
		trnMain.Rotate(new Vector3(0.0f, fr, 0.0f));
		if (bTransform) sprMain.Transform();
	}
	public void FlipVertical(bool bTransform){
		Rotate(180.0f, bTransform);
	}
	public void FlipHorizontal(bool bTransform){
		RotateY(180.0f, bTransform);
	}
	
	
	
	
	// visually scales the sprite
	public void SetSize(float fp){
		// Sizes are relative to the stored screenWidth and screenHeight rather than the current
		// drawn size, so SetSize(2) means twice that base size.
		sprMain.SetSizeXY((float)screenWidth * fp, (float)screenHeight * fp);
	}
	
	public void SetSize2(float fp, float fp2){
		sprMain.SetSizeXY((float)screenWidth * fp, (float)screenHeight * fp2);
	}
	
	public void SetSizeY(float fp){
		sprMain.SetSizeXY((float)screenWidth * 1, (float)screenHeight * fp);
	}
	
	public void SetSizeXY(float fx, float fy){
		if (sprMain.width != fx || sprMain.height != fy){
			sprMain.SetSizeXY(fx, fy);
		}
	}
	
	// resets the size back to original size
	// used for levels that grow
	public void ResetSize(){
		sprMain.SetSizeXY(screenWidth, screenHeight);
	}

	
	// this is used to get different parts of the sprite from the atlas by changing the UV mapping
	public void ChangeUVMap(int iwidth, int iheight, int leftPixelX, int topPixelY){
		// The UV origin is the bottom-left of the region, so the pixel y passed is the top edge
		// plus the height, as in iConvertY.
		sprMain.lowerLeftUV = sm.PixelCoordToUVCoord(new Vector2(leftPixelX, topPixelY + iheight));
		sprMain.uvDimensions = sm.PixelSpaceToUVSpace(iwidth, iheight);
		sprMain.SetSizeXY(iwidth, iheight);
		// Storing the new size makes SetSize, ResetSize and ChangeFrame work from this region from
		// now on.
		screenWidth = iwidth;
		screenHeight = iheight;
		texWidth = iwidth;
		texHeight = iheight;
	}
	
	public void ChangeFrame(int x, int y){
		// Keeps the current region size and only moves its origin; x and y are the top-left pixel
		// of the frame in the atlas.
		sprMain.lowerLeftUV = sm.PixelCoordToUVCoord(new Vector2(x, y + texHeight));
	}
	
	
	public void Hide(){
		hidden = true;
		sm.HideSprite(sprMain);
		sm.HideSprite(sprMain);	// needs to be called twice, because there are two sprites in a pandaatlas1 sprite
	}
	
	public void Show(){
		hidden = false;
		sm.ShowSprite(sprMain);
	}
				
	/// <summary>
	/// The null checks and clearing both fields let this run more than once without touching the
	/// manager again.
	/// </summary>
	public void DestroySprite(){
		if (sprMain != null){
			sm.RemoveSprite(sprMain);
		}
		if (trnMain != null){
			GameObject.Destroy(trnMain.gameObject);
		}
		sprMain = null;
		trnMain = null;
	}
	
	
	/// <summary>
	/// SpriteObject is a plain class, so its coroutine runs through main's StartCoroutine.
	/// </summary>
	public void TestYield(){
		main.StartCoroutine(WaitAndPrint(2.0f));
	}
	
	private IEnumerator WaitAndPrint(float waitTime) {
    	yield return new WaitForSeconds(waitTime);
	}

}
