using UnityEngine;
using System.Collections;

/// <summary>
/// The arrow bar at the bottom left: one button per arrow type, indexed like ArrowType (normal,
/// fire, frost, lightning, volley), and the combo meter beside it. A special arrow is offered once
/// its upgrade level is above 0. After a shot the used type recharges for
/// GameLevel.GetArrowRechargeTime seconds, and a recharging special arrow hands the selection
/// back to the normal arrow.
/// </summary>
public class UIArrowBar {
	public ArrowType arrowType = ArrowType.normal;
	public UIButton[] btnArrows;
	
	public SpriteObject soArrowBG;
	public SpriteObject soMeterBG;
	public SpriteObject soMeterFG;
	public SpriteObject soMeterCap;
	public SpriteObject soMeterStar;
	
	// the normal arrow's recharge, which is what stops the next shot
	public bool Charging {
		get { return btnArrows[0].charging; }
	}
	
	private Main main;
	private SpriteManager sm;
	private bool bDisabled;
	private int[] iRecharge = new int[5];	// bumped to cancel a running recharge
	
	private const int METER_FG_WIDTH = 76;
	private const int METER_FG_HEIGHT = 10;
	private const int METER_FG_TEXX = 82;
	private const int METER_FG_TEXY = 610;
	private int meterX;
	private int meterY;

	public void Init(Main csMain, SpriteManager smManager) {
		main = csMain;
		sm = smManager;
		
		soArrowBG = new SpriteObject();
		soArrowBG.Init(main, sm);
		soArrowBG.CreateSprite("arrowBarBG", 250, 36, 0, 570, 0, main.screenHeight - 36, 1);
		
		// normal look from the arrow icons the store also shows, selected look below them
		int[] screenX = {8, 57, 105, 153, 201};
		int[] screenY = {main.screenHeight - 45, main.screenHeight - 44, main.screenHeight - 44, main.screenHeight - 45, main.screenHeight - 45};
		int[] texX = {2, 47, 91, 135, 179};
		int[] texY = {1, 1, 1, 0, 0};
		btnArrows = new UIButton[5];
		for (int i = 0; i < 5; i++) {
			btnArrows[i] = new UIButton();
			btnArrows[i].Init(main, sm, "btnArrow_" + (ArrowType)i);
			btnArrows[i].CreateNormal(42, 38, texX[i], texY[i], screenX[i], screenY[i], 2);
			btnArrows[i].CreateSelected(42, 38, i * 44, 530);
		}
		
		// the meter sits right of where an earned Pandamania button lands
		meterX = main.screenWidth - 110;
		meterY = main.screenHeight - 22;
		soMeterBG = new SpriteObject();
		soMeterBG.Init(main, sm);
		soMeterBG.CreateSprite("meterBG", 80, 14, 0, 610, meterX - 2, meterY - 2, 1);
		soMeterFG = new SpriteObject();
		soMeterFG.Init(main, sm);
		soMeterFG.CreateSprite("meterFG", METER_FG_WIDTH, METER_FG_HEIGHT, METER_FG_TEXX, METER_FG_TEXY, meterX, meterY, 2);
		soMeterCap = new SpriteObject();
		soMeterCap.Init(main, sm);
		soMeterCap.CreateSprite("meterCap", 6, 14, 160, 610, meterX, meterY - 2, 3);
		soMeterStar = new SpriteObject();
		soMeterStar.Init(main, sm);
		soMeterStar.CreateSprite("meterStar", 30, 30, 168, 610, main.screenWidth - 34, main.screenHeight - 33, 3);
		
		ResetStates(false);
		UpdateMeter(0);
	}
	
	// the bar and its buttons; callers show and hide the meter sprites themselves
	public void Show() {
		soArrowBG.Show();
		for (int i = 0; i < 5; i++) {
			btnArrows[i].Show();
		}
	}
	
	public void Hide() {
		soArrowBG.Hide();
		for (int i = 0; i < 5; i++) {
			btnArrows[i].Hide();
		}
	}
	
	public void Enable() {
		bDisabled = false;
		UpdateEnabled();
	}
	
	public void Disable() {
		bDisabled = true;
		UpdateEnabled();
	}
	
	/// <summary>
	/// Ends every recharge and goes back to the normal arrow. bPlain (the store) leaves every
	/// button unselected in full colour; otherwise the normal arrow is selected and arrows not
	/// bought yet are greyed.
	/// </summary>
	public void ResetStates(bool bPlain) {
		arrowType = ArrowType.normal;
		for (int i = 0; i < 5; i++) {
			iRecharge[i]++;
			btnArrows[i].charging = false;
			// the selected look follows the normal one after callers move it
			btnArrows[i].soSelected.MoveXY(btnArrows[i].soNormal.trnMain.position.x, btnArrows[i].soNormal.trnMain.position.y, true);
			btnArrows[i].Select(!bPlain && i == 0);
			if (bPlain) {
				btnArrows[i].soNormal.ResetColor();
				btnArrows[i].soSelected.ResetColor();
			} else {
				UpdateLook(i);
			}
		}
		UpdateEnabled();
	}
	
	public void OnMouseDown(Vector3 xy) {
		for (int i = 0; i < 5; i++) {
			btnArrows[i].OnMouseDown(xy);
		}
	}
	
	/// <summary>
	/// Every button sees the release, so a press that turned into an aim is dropped. True when an
	/// arrow was chosen.
	/// </summary>
	public bool OnMouseUp(Vector3 xy) {
		int iChosen = -1;
		for (int i = 0; i < 5; i++) {
			if (btnArrows[i].OnMouseUp(xy)) {
				iChosen = i;
			}
		}
		if (iChosen == -1) {
			return false;
		}
		main.gameAudio.PlaySound(SoundFX.btnClick);
		SelectArrow((ArrowType)iChosen);
		return true;
	}
	
	/// <summary>
	/// Fills the meter with the combo, full at GameLevel.combo5x where the combo is capped. The cap
	/// rides on the end of the fill.
	/// </summary>
	public void UpdateMeter(int combo) {
		int comboFull = main.gameLevel.combo5x;
		int w = Mathf.Min(Mathf.Max(combo, 0), comboFull) * METER_FG_WIDTH / comboFull;
		soMeterFG.ChangeUVMap(w, METER_FG_HEIGHT, METER_FG_TEXX, METER_FG_TEXY);
		soMeterFG.MoveXYScreenInt(meterX, meterY, true);
		soMeterCap.MoveXYScreenInt(meterX + w, meterY - 2, true);
	}
	
	public void Recharge(ArrowType at) {
		int i = (int)at;
		if (i >= btnArrows.Length) {
			return;
		}
		iRecharge[i]++;
		btnArrows[i].charging = true;
		UpdateLook(i);
		if (i != 0 && arrowType == at) {
			SelectArrow(ArrowType.normal);
		}
		main.StartCoroutine(RechargeCR(i, iRecharge[i], main.time + main.gameLevel.GetArrowRechargeTime(at, ArrowLevel(i))));
	}
	
	private IEnumerator RechargeCR(int i, int iRun, float fDone) {
		while (main.time < fDone) {
			if (iRecharge[i] != iRun) {
				yield break;
			}
			yield return null;
		}
		if (iRecharge[i] != iRun) {
			yield break;
		}
		btnArrows[i].charging = false;
		UpdateLook(i);
		if (i == 0) {
			main.gameLevel.OnArrowChargingDone();
		}
	}
	
	private void SelectArrow(ArrowType at) {
		arrowType = at;
		for (int i = 0; i < 5; i++) {
			btnArrows[i].Select(i == (int)at);
		}
	}
	
	// upgrade level of the type on button i; 0 means not bought
	private int ArrowLevel(int i) {
		switch ((ArrowType)i) {
		case ArrowType.fire:
			return main.gameLevel.fireLevel;
		case ArrowType.frost:
			return main.gameLevel.frostLevel;
		case ArrowType.lightning:
			return main.gameLevel.lightningLevel;
		case ArrowType.volley:
			return main.gameLevel.volleyLevel;
		}
		return main.gameLevel.normalLevel;
	}
	
	private void UpdateEnabled() {
		for (int i = 0; i < 5; i++) {
			btnArrows[i].enabled = !bDisabled && ArrowLevel(i) > 0;
		}
	}
	
	// greyed while not bought or recharging
	private void UpdateLook(int i) {
		if (btnArrows[i].charging || ArrowLevel(i) == 0) {
			btnArrows[i].soNormal.RemoveColor(0.5f);
			btnArrows[i].soSelected.RemoveColor(0.5f);
		} else {
			btnArrows[i].soNormal.ResetColor();
			btnArrows[i].soSelected.ResetColor();
		}
	}
}
