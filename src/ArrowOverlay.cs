/*
 * Shows a fire, frost or lightning hit effect on a struck enemy: CreateOverlay picks a sprite
 * region by that element's level, plays its hit sound and parents the sprite to the enemy's
 * transform. Animate steps frames at animateFPS whenever it is called after nextAnimate has
 * passed. FadeOut starts a short alpha fade that sets bRemove when done, and Destroy detaches and
 * frees the sprite. Init must come first so main is set.
 */
using UnityEngine;
using System.Collections;

public class ArrowOverlay
{
    private Main				main;
    public SpriteObject			so;
    public ArrowType            arrowType;
    public bool                 bRemove;
    public bool                 bFading;
    /// <summary>
    /// Frames per strip; with the default 3 the frame index cycles 1, 2, 0, 1, ...
    /// </summary>
    public int                  frames = 3;
    public int                  arrowLevel = 1;
    public float                animateFPS = 10f;
    private int                 currentFrame = 1;
    private float               nextAnimate;

    public void Init(Main main)
    {
        this.main = main;
    }

    public void CreateOverlay(ArrowType arrowType, Vector3 pos, SpriteObject soBaddie)
    {
        this.frames = 3;
        this.arrowType = arrowType;
        this.so = new SpriteObject();
        this.so.Init(this.main, this.main.smGameObjects);

        // arrowLevel feeds the sprite name; other types leave it unchanged.
        switch (arrowType)
        {
            case ArrowType.fire:
                this.arrowLevel = this.main.gameLevel.fireLevel;
                break;
            case ArrowType.frost:
                this.arrowLevel = this.main.gameLevel.frostLevel;
                break;
            case ArrowType.lightning:
                this.arrowLevel = this.main.gameLevel.lightningLevel;
                break;
        }

        switch (arrowType)
        {
            case ArrowType.fire:
                // The level picks the atlas region and size; level 6 reuses level 5's region
                // scaled 1.5 times.
                switch (this.main.gameLevel.fireLevel)
                {
                    case 1:
                        this.so.CreateSprite(arrowType.ToString() + "OverlayLvl" + this.arrowLevel, 46, 46, 0, 0, 0, 0, 1);
                        break;
                    case 2:
                        this.so.CreateSprite(arrowType.ToString() + "OverlayLvl" + this.arrowLevel, 58, 58, 0, 46, 0, 0, 1);
                        break;
                    case 3:
                        this.so.CreateSprite(arrowType.ToString() + "OverlayLvl" + this.arrowLevel, 74, 80, 0, 105, 0, 0, 1);
                        break;
                    case 4:
                        this.so.CreateSprite(arrowType.ToString() + "OverlayLvl" + this.arrowLevel, 84, 106, 0, 185, 0, 0, 1);
                        break;
                    case 5:
                        this.so.CreateSprite(arrowType.ToString() + "OverlayLvl" + this.arrowLevel, 84, 108, 0, 291, 0, 0, 1);
                        break;
                    case 6:
                        this.so.CreateSprite(arrowType.ToString() + "OverlayLvl" + this.arrowLevel, 84, 108, 0, 291, 0, 0, 1);
                        this.so.SetSize(1.5f);
                        break;
                }
                this.main.gameAudio.PlaySound(SoundFX.fireHit);
                break;

            case ArrowType.frost:
                // Frost animates at half the default rate: 5 fps, a frame every 0.2 s.
                this.animateFPS = 5f;
                switch (this.main.gameLevel.frostLevel)
                {
                    case 1:
                        this.so.CreateSprite(arrowType.ToString() + "OverlayLvl" + this.arrowLevel, 28, 30, 270, 0, 0, 0, 1);
                        break;
                    case 2:
                        this.so.CreateSprite(arrowType.ToString() + "OverlayLvl" + this.arrowLevel, 38, 38, 174, 67, 0, 0, 1);
                        break;
                    case 3:
                        this.so.CreateSprite(arrowType.ToString() + "OverlayLvl" + this.arrowLevel, 44, 46, 138, 0, 0, 0, 1);
                        break;
                    case 4:
                        this.so.CreateSprite(arrowType.ToString() + "OverlayLvl" + this.arrowLevel, 50, 64, 288, 41, 0, 0, 1);
                        break;
                    case 5:
                        this.so.CreateSprite(arrowType.ToString() + "OverlayLvl" + this.arrowLevel, 72, 80, 222, 105, 0, 0, 1);
                        break;
                    case 6:
                        this.so.CreateSprite(arrowType.ToString() + "OverlayLvl" + this.arrowLevel, 72, 80, 222, 105, 0, 0, 1);
                        this.so.SetSize(1.5f);
                        break;
                }
                this.main.gameAudio.PlaySound(SoundFX.iceHit);
                break;

            case ArrowType.lightning:
                this.so.CreateSprite(arrowType.ToString() + "OverlayLvl" + this.arrowLevel, 74, 274, 504, 0, 0, 0, 1);
                // Random.Range with ints excludes the upper bound, so this is a 1-in-2 chance to
                // flip the bolt.
                if (Random.Range(1, 3) == 1)
                {
                    this.so.Rotate(180f, false);
                }

                if (this.main.gameLevel.lightningLevel >= 6)
                {
                    this.so.SetSize(1.5f);
                }
                
                this.main.gameAudio.PlaySound(SoundFX.thunderHit);
                break;
        }
        // Parenting makes the overlay move with the enemy.
        this.so.trnMain.parent = soBaddie.trnMain;
        if (arrowType == ArrowType.lightning)
        {
            // Lightning is shifted up by half its sprite height relative to pos.
            this.so.MoveXYInt(pos.x, pos.y + (so.sprMain.height / 2f), true);
        }
        else
        {
            this.so.MoveXYInt(pos.x, pos.y, true);
        }
        // Takes the next value of the level's counter, so each overlay gets a distinct, increasing
        // draw layer before the re-sort.
        this.so.sprMain.drawLayer = this.main.gameLevel.overlayZOrder++;
        this.main.smGameObjects.SortDrawingOrder();
    }

    public void Animate()
    {
        // The wait is (100 / fps) / 100 = 1 / fps seconds: 0.1 s at 10 fps.
        if (this.main.time > this.nextAnimate)
        {
            this.nextAnimate = this.main.time + ((100 / 
                this.animateFPS) / 100f);
            this.so.sprMain.Transform();
            // The sprite transform still updates for lightning or when currentFrame is -1, but the
            // frame does not change.
            if (this.currentFrame == -1 || this.arrowType == ArrowType.lightning) return;
            // The frame is found by offsetting texX by currentFrame texture widths along the
            // strip.
            this.so.ChangeFrame(this.so.texX + (this.currentFrame * this.so.texWidth), this.so.texY);
            this.currentFrame++;
            if (this.currentFrame > this.frames - 1)
            {
                this.currentFrame = 0;
            }
        }
    }

    public void FadeOut()
    {
        if (this.bFading) return;
        this.bFading = true;
        this.main.StartCoroutine(this.FadeOutCR());
    }

    /// <summary>
    /// Five steps of -.2 alpha, .02 s apart, make the sprite transparent in about 0.1 s; bRemove is
    /// set even if the sprite went null first.
    /// </summary>
    private IEnumerator FadeOutCR()
    {
        Color clr = this.so.sprMain.color;
        for (int i = 0; i < 5; i++)
        {
            if (this.so == null)
                break;

            clr.a -= .2f;
            this.so.sprMain.SetColor(clr);

            yield return new WaitForSeconds(0.02f);
        }
        this.bRemove = true;
    }

    /// <summary>
    /// Detaches from the enemy before destroying; the null check makes repeated calls do nothing.
    /// </summary>
    public void Destroy()
    {
        if (this.so == null) return;
        this.so.trnMain.parent = null;
        this.so.DestroySprite();
        this.so = null;
    }
}
