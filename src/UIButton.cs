using UnityEngine;

/// <summary>
/// A clickable sprite. A press inside grows the sprite by clickSize pixels; the release resets it
/// and counts as a click only when it lands inside the same button. The hit test is soNormal's
/// mouseRect, so IncreaseMouseRect on soNormal widens it. tag and tag2 are free for the caller.
/// </summary>
public class UIButton {
	public SpriteObject soNormal;
	public SpriteObject soSelected;	// optional second look, shown instead of soNormal while selected
	
	public bool hidden;
	public bool enabled = true;
	public bool charging;
	public ClickState clickState;
	public int clickSize = 6;
	public int tag;
	public int tag2;
	
	private Main main;
	private SpriteManager sm;
	private string sName;
	private bool bSelected;
	
	public void Init(Main csMain, SpriteManager smManager, string strName) {
		main = csMain;
		sm = smManager;
		sName = strName;
	}
	
	public void CreateNormal(int iWidth, int iHeight, int iTexX, int iTexY, int iScreenX, int iScreenY, int iZOrder) {
		soNormal = new SpriteObject();
		soNormal.Init(main, sm);
		soNormal.CreateSprite(sName, iWidth, iHeight, iTexX, iTexY, iScreenX, iScreenY, iZOrder);
		UpdateSprites();
	}
	
	// placed over soNormal, one layer above it
	public void CreateSelected(int iWidth, int iHeight, int iTexX, int iTexY) {
		soSelected = new SpriteObject();
		soSelected.Init(main, sm);
		soSelected.CreateSprite(sName + "_selected", iWidth, iHeight, iTexX, iTexY, soNormal.screenX, soNormal.screenY, soNormal.zorder + 1);
		UpdateSprites();
	}
	
	public void Select(bool bSelect) {
		bSelected = bSelect;
		clickState = bSelect ? ClickState.selected : ClickState.none;
		UpdateSprites();
	}
	
	public bool Contains(Vector3 xy) {
		return soNormal.mouseRect.Contains(xy);
	}
	
	public bool OnMouseDown(Vector3 xy) {
		if (hidden || !enabled || charging || !Contains(xy)) {
			return false;
		}
		clickState = ClickState.down;
		if (bSelected && soSelected != null) {
			ScaleButton(soSelected);
		} else {
			ScaleButton(soNormal);
		}
		return true;
	}
	
	/// <summary>
	/// Any release ends a press on this button; only one inside it returns true.
	/// </summary>
	public bool OnMouseUp(Vector3 xy) {
		if (clickState != ClickState.down) {
			return false;
		}
		clickState = bSelected ? ClickState.selected : ClickState.none;
		soNormal.ResetSize();
		if (soSelected != null) {
			soSelected.ResetSize();
		}
		return !hidden && enabled && !charging && Contains(xy);
	}
	
	// pressed look; ResetSize on the sprite undoes it
	public void ScaleButton(SpriteObject so) {
		so.SetSizeXY(so.screenWidth + clickSize, so.screenHeight + clickSize);
	}
	
	public void Show() {
		hidden = false;
		UpdateSprites();
	}
	
	public void Hide() {
		hidden = true;
		UpdateSprites();
	}
	
	public void Destroy() {
		soNormal.DestroySprite();
		if (soSelected != null) {
			soSelected.DestroySprite();
		}
	}
	
	private void UpdateSprites() {
		bool bShowSelected = bSelected && soSelected != null;
		if (hidden || bShowSelected) {
			soNormal.Hide();
		} else {
			soNormal.Show();
		}
		if (soSelected != null) {
			if (bShowSelected && !hidden) {
				soSelected.Show();
			} else {
				soSelected.Hide();
			}
		}
	}
}
