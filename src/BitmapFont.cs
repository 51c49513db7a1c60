/*
 * Draws text from a sprite atlas in two ways: a fixed pool of digit sprites that is reused for
 * numbers, and one new sprite per character for strings. Init must run before CreateNumberFont or
 * CreateAlphaFont, because sprite creation needs the main object, its sprite manager and the
 * parent transform. DisplayString starts the DisplayStringCR coroutine. That coroutine calls
 * CalculateLine to split the text into wrapped lines and CharOffset to find each glyph's atlas
 * cell, and it can pause between letters. The cursors (i, sx, sy, sx2, ox, charSpace, sLine) are
 * fields shared by these methods, so each call leaves state that the next call reads.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class BitmapFont
{
    public Main main;
    SpriteManager smUI;
    public SpriteObject[] soNums;
    public Color clrNumber = Color.yellow;
    public string currentNum;
    int numDigits;
    public float typeSpeed = 0.05f;
    public TextJustify textJustify;
    public bool VCenter;
    /// <summary>
    /// Atlas origin of the letter glyphs and the size of one glyph cell, all set by
    /// CreateAlphaFont.
    /// </summary>
    int texX, texY, cellWidth, cellHeight;
    public List<SpriteObject> letters;
    /// <summary>
    /// Horizontal advance in pixels: 5 after a comma and 9 for every other character. It is
    /// reassigned as text is measured and drawn, so its value carries over between methods.
    /// </summary>
    int charSpace;
    public bool hidden;
    public bool rendering;
    /// <summary>
    /// Set by SetBounds. The width drives wrapping and the centered offset, and the height drives
    /// the VCenter offset.
    /// </summary>
    int boundWidth, boundHeight;
    BitmapFontOffset bfo = new BitmapFontOffset();
    public Transform parent;
    /// <summary>
    /// i is the sprite index in DisplayNumber and also the string cursor in CalculateLine, so both
    /// methods share one field.
    /// </summary>
    int i, di;
    float numX;
    char c; int si;
    SpriteObject so;
    public bool destroyed;
    public bool bStop;
    public string text;
    int screenX;
    /// <summary>
    /// sx is the running x cursor. sx2 holds the cursor at the last non-space character that was
    /// measured and serves as the line's right edge when centering.
    /// </summary>
    int sx, sy, sx2;
    int sxTemp;
    int ox;
    int j;
    int y;
    int lines;
    string sLine;
    public void Init(Main csMain)
    {
        main = csMain;
        smUI = main.smUI;
        if (parent == null)
            parent = main.trnSpriteParent;
    }
    /// <summary>
    /// Lays out the digit sprites from a start x that depends on textJustify. Only '0' to '9'
    /// change a sprite's atlas cell.
    /// </summary>
    public void DisplayNumber(string sNum, float screenX, float screenY)
    {
        bool isHidden = hidden;
        // The check compares against the untruncated string from the last call, so an unchanged
        // value costs nothing.
        if (sNum == currentNum)
            return;
        currentNum = sNum;
        // Digits beyond the pool size set by CreateNumberFont are cut off at the right.
        if (sNum.Length > numDigits)
            sNum = sNum.Substring(0, numDigits);
        i = 0;
        numX = screenX;
        float totalWidth = 0;
        // Width is measured only for right and center justification. '0' counts 14, '1' counts 6,
        // other digits count 12 and any other character counts 0.
        if (textJustify != TextJustify.left)
        {
            for (di = 0; di < sNum.Length; ++di)
            {
                c = sNum[di];
                switch (c)
                {
                    case '0': totalWidth += 14; break;
                    case '1': totalWidth += 6; break;
                    case '2':
                    case '3':
                    case '4':
                    case '5':
                    case '6':
                    case '7':
                    case '8':
                    case '9': totalWidth += 12; break;
                }
            }
        }
        // For example, "10" at screenX 100 has a total width of 20, so it starts at x 80 when
        // right-justified and at x 90 when centered.
        if (textJustify == TextJustify.right)
            numX = screenX - totalWidth;
        if (textJustify == TextJustify.center)
            numX = screenX - (totalWidth / 2);
        int ox = 0;
        int oy = 0;
        // White selects a second set of digit glyphs: every source cell moves 204 pixels right and
        // 40 pixels up in atlas coordinates.
        if (clrNumber == Color.white)
        {
            ox = 3 * 68;
            oy = -10 * 4;
        }
        for (di = 0; di < sNum.Length; ++di)
        {
            c = sNum[di];
            switch (c)
            {
                case '0': soNums[i].ChangeUVMap(14, 16, 241 + ox, 130 + oy); break;
                case '1': soNums[i].ChangeUVMap(6, 16, 130 + ox, 130 + oy); break;
                case '2': soNums[i].ChangeUVMap(12, 16, 137 + ox, 130 + oy); break;
                case '3': soNums[i].ChangeUVMap(12, 16, 150 + ox, 130 + oy); break;
                case '4': soNums[i].ChangeUVMap(12, 16, 163 + ox, 130 + oy); break;
                case '5': soNums[i].ChangeUVMap(12, 16, 176 + ox, 130 + oy); break;
                case '6': soNums[i].ChangeUVMap(12, 16, 189 + ox, 130 + oy); break;
                case '7': soNums[i].ChangeUVMap(12, 16, 202 + ox, 130 + oy); break;
                case '8': soNums[i].ChangeUVMap(12, 16, 215 + ox, 130 + oy); break;
                case '9': soNums[i].ChangeUVMap(12, 16, 228 + ox, 130 + oy); break;
            }
            // The next digit starts at this sprite's width rather than at the measured width
            // table.
            soNums[i].MoveXYScreen(numX, screenY, true);
            numX += soNums[i].sprMain.width;
            i++;
            // If the font was hidden on entry, the sprites just repositioned are hidden again.
            if (isHidden)
                Hide();
        }
        // Pool slots past the string's length are hidden, so a shorter number leaves no stale
        // digits.
        while (i < soNums.Length)
        {
            soNums[i].Hide();
            i++;
        }
    }
    public void Hide()
    {
        hidden = true;
        if (soNums != null)
            for (int i = 0; i < soNums.Length; ++i)
                soNums[i].Hide();
        if (letters != null)
            for (si = 0; si < letters.Count; ++si)
            {
                so = letters[si];
                so.Hide();
            }
    }
    public void Show()
    {
        hidden = false;
        // Number sprites are shown only once a number has been displayed. Slots past currentNum's
        // length are then hidden again.
        if (soNums != null && currentNum != null)
        {
            for (int i = 0; i < soNums.Length; ++i)
                soNums[i].Show();
            for (int i = currentNum.Length; i < soNums.Length; ++i)
                soNums[i].Hide();
        }
        if (letters != null)
            for (si = 0; si < letters.Count; ++si)
            {
                so = letters[si];
                so.Show();
            }
    }
    /// <summary>
    /// Builds the pool of digit sprites. Each sprite starts on the '0' cell, sized 12 by 16, and
    /// stays hidden until DisplayNumber places it.
    /// </summary>
    public void CreateNumberFont(int digits)
    {
        numDigits = digits;
        soNums = new SpriteObject[digits];
        for (int i = 0; i < soNums.Length; ++i)
        {
            soNums[i] = new SpriteObject();
            soNums[i].Init(main, smUI);
            soNums[i].CreateSprite("bfNumPos" + i, 12, 16, 241, 130, 0, 0, 5);
            soNums[i].trnMain.parent = parent;
            soNums[i].Hide();
        }
    }
    /// <summary>
    /// Frees the number sprites and every letter sprite, and sets destroyed so that a running
    /// DisplayStringCR stops at its next check.
    /// </summary>
    public void Destroy()
    {
        if (soNums != null)
        {
            for (int i = 0; i < soNums.Length; ++i)
                soNums[i].DestroySprite();
            soNums = null;
        }
        if (letters != null)
            for (si = 0; si < letters.Count; ++si)
            {
                so = letters[si];
                so.DestroySprite();
            }
        destroyed = true;
    }
    /// <summary>
    /// Stores the glyph atlas layout and starts a new, empty letter list. This must run before
    /// ClearLetters or any string display.
    /// </summary>
    public void CreateAlphaFont(int texX, int texY, int cellWidth, int cellHeight)
    {
        this.texX = texX;
        this.texY = texY;
        this.cellWidth = cellWidth;
        this.cellHeight = cellHeight;
        charSpace = 9;
        letters = new List<SpriteObject>();
    }
    public void SetBounds(int width, int height)
    {
        boundWidth = width;
        boundHeight = height;
    }
    /// <summary>
    /// Frees the letter sprites instead of hiding them, then empties the list.
    /// </summary>
    public void ClearLetters()
    {
        for (int i = 0; i < letters.Count; ++i)
        {
            letters[i].DestroySprite();
        }
        letters.Clear();
    }
    public void ClearNumbers()
    {
        for (int i = 0; i < soNums.Length; ++i)
        {
            so = soNums[i];
            so.Hide();
        }
    }
    public void ShowNumbers()
    {
        for (int i = 0; i < soNums.Length; ++i)
        {
            so = soNums[i];
            so.Show();
        }
    }
    /// <summary>
    /// Setting bStop makes a coroutine that is already drawing leave its loops. The new coroutine
    /// then waits for that one to finish.
    /// </summary>
    public void DisplayString(string str, int screenX, int screenY, Color clr, bool clear)
    {
        bStop = true;
        text = str;
        if (clear)
            ClearLetters();
        main.StartCoroutine(DisplayStringCR(str, screenX, screenY, clr));
    }
    /// <summary>
    /// Builds the next line into sLine, starting at cursor i and advancing sx. Returns true when
    /// the string ends and false at a newline or a wrap point.
    /// </summary>
    bool CalculateLine(string str)
    {
        sLine = string.Empty;
        while (i < str.Length)
        {
            if (str[i] == ',')
                charSpace = 5;
            else
                charSpace = 9;
            // The cursor advances before the newline check, so a newline also adds one spacing
            // step. The newline itself is not added to sLine.
            sx += charSpace;
            if (str[i] == '\n')
            {
                i++;
                return false;
            }
            sLine += str[i];
            // Spaces advance the cursor with no look-ahead, so a wrap can only happen at the first
            // letter of a word.
            if (str[i] == ' ')
                i++;
            else
            {
                // Measures from this character to the end of its word. This gives sxTemp, the x
                // where the word would end, and saves the current cursor in sx2.
                j = i;
                sxTemp = sx;
                sx2 = sx;
                while (j < str.Length)
                {
                    if (str[j] == ' ')
                        break;
                    if (str[j] == ',')
                        charSpace = 5;
                    else
                        charSpace = 9;
                    sxTemp += charSpace;
                    j++;
                }
                // A width of 0 or less disables wrapping. The word is pushed to the next line
                // because i is not advanced past it; a word that starts its line stays on it.
                if (boundWidth > 0 && sxTemp - screenX > boundWidth && sLine.Length >= 2 && sLine[sLine.Length - 2] == ' ')
                {
                    // Removes the word's first character and the space before it; sx2 is reduced
                    // by the same amount.
                    sLine = sLine.Remove(sLine.Length - 2, 2);
                    sx2 -= (charSpace * 2);
                    return false;
                }
                // The character fits, so the cursor moves on. Further letters of the same word run
                // the look-ahead again and never trigger a wrap, because their preceding character
                // is not a space.
                i++;
            }
        }
        return true;
    }
    /// <summary>
    /// Places one line of non-space characters into the caller's list without wrapping, waiting or
    /// stop checks. It uses whatever charSpace was left from earlier calls, and it overwrites the
    /// sx, sy, j and ox fields that the coroutine also uses.
    /// </summary>
    public void RenderStringSprites(string str, int screenX, int screenY, Color clr, List<SpriteObject> renderLetters)
    {
        sx = screenX;
        sy = screenY;
        j = 0;
        ox = 0;
        for (int y = 0; y < str.Length; ++y)
        {
            sx += charSpace;
            if (str[y] == ' ')
                continue;
            CharOffset(str[y]);
            so = new SpriteObject();
            so.Init(main, smUI);
            so.CreateSprite("bfAlpha_" + str[y], cellWidth, cellHeight, texX + bfo.x, texY + bfo.y, (sx - charSpace) + ox, sy, 10);
            so.trnMain.parent = parent;
            smUI.SortDrawingOrder();
            so.sprMain.SetColor(clr);
            renderLetters.Add(so);
        }
    }
    /// <summary>
    /// Renders the text line by line, and optionally one letter per typeSpeed seconds. Wrapping and
    /// centering are measured against the screenX field stored here.
    /// </summary>
    public IEnumerator DisplayStringCR(string str, int screenX, int screenY, Color clr)
    {
        this.screenX = screenX;
        // While an earlier run is still drawing, this run raises bStop every 0.02 seconds and
        // clears that run's letters until it finishes.
        while (rendering)
        {
            bStop = true;
            yield return new WaitForSeconds(0.02f);
            ClearLetters();
        }
        rendering = true;
        bStop = false;
        sx = screenX;
        sy = screenY;
        j = 0; sxTemp = 0;
        lines = 0; ox = 0;
        i = 0;
        // The text is lowercased because CharOffset maps only lowercase letters. Any character it
        // does not list falls back to the first cell of the top row.
        str = str.Trim();
        str = str.ToLower();
        bool bEOF = false;
        if (VCenter)
        {
            while (!bEOF)
            {
                bEOF = CalculateLine(str);
                sx = screenX;
                lines++;
                if (bStop || destroyed)
                    break;
            }
            // For example, with boundHeight 100, cellHeight 20 and 2 measured lines, the text
            // starts 30 pixels lower. The cursors are then reset so the drawing pass measures the
            // text again from the start.
            sy += (boundHeight - (lines * cellHeight)) / 2;
            bEOF = false;
            sx = screenX;
            j = 0; sxTemp = 0;
            lines = 0; ox = 0;
            i = 0;
        }
        while (!bEOF)
        {
            bEOF = CalculateLine(str);
            if (textJustify == TextJustify.center)
                ox = (boundWidth - (sx2 - screenX)) / 2;
            else
                ox = 0;
            sx = screenX;
            if (textJustify == TextJustify.left || textJustify == TextJustify.center)
            {
                for (y = 0; y < sLine.Length; ++y)
                {
                    // The cursor first advances by the previous character's spacing, and then the
                    // spacing for this character is chosen. The sprite's x is the cursor minus
                    // that new spacing.
                    sx += charSpace;
                    if (sLine[y] == ',')
                        charSpace = 5;
                    else
                        charSpace = 9;
                    if (sLine[y] == ' ')
                        continue;
                    CharOffset(sLine[y]);
                    if (bStop || destroyed)
                        break;
                    so = new SpriteObject();
                    so.Init(main, smUI);
                    so.CreateSprite("bfAlpha_" + sLine[y], cellWidth, cellHeight, texX + bfo.x, texY + bfo.y, (sx - charSpace) + ox, sy, 10);
                    so.trnMain.parent = parent;
                    smUI.SortDrawingOrder();
                    so.sprMain.SetColor(clr);
                    letters.Add(so);
                    // A typeSpeed of zero or less creates the whole line in a single frame.
                    if (typeSpeed > 0f)
                        yield return new WaitForSeconds(typeSpeed);
                }
            }
            if (textJustify == TextJustify.right)
            {
                // Right justification walks the line backwards from screenX, stepping left by each
                // character's spacing. The letters are therefore added to the list in reverse
                // order.
                for (y = sLine.Length - 1; y >= 0; --y)
                {
                    if (sLine[y] == ',')
                        charSpace = 5;
                    else
                        charSpace = 9;
                    sx -= charSpace;
                    if (sLine[y] == ' ')
                        continue;
                    CharOffset(sLine[y]);
                    if (bStop || destroyed)
                        break;
                    so = new SpriteObject();
                    so.Init(main, smUI);
                    so.CreateSprite("bfAlpha_" + sLine[y], cellWidth, cellHeight, texX + bfo.x, texY + bfo.y, (sx - charSpace) + ox, sy, 10);
                    so.trnMain.parent = parent;
                    smUI.SortDrawingOrder();
                    so.sprMain.SetColor(clr);
                    letters.Add(so);
                    if (typeSpeed > 0f)
                        yield return new WaitForSeconds(typeSpeed);
                }
            }
            // A stop or destroy request ends the line loop. Letters already drawn remain in the
            // list.
            if (bStop || destroyed)
                break;
            sx = screenX;
            sy += cellHeight;
            lines++;
        }
        rendering = false;
        // If Destroy ran during rendering, it runs again here so that sprites created before the
        // stop are released.
        if (destroyed)
            Destroy();
        yield return true;
    }
    /// <summary>
    /// Sets bfo to the glyph's offset inside the atlas. Letters use row 0 with column a=0 to z=25,
    /// and digits and punctuation use a second row that starts cellWidth pixels down.
    /// </summary>
    void CharOffset(char c)
    {
        bfo.x = 0;
        bfo.y = 0;
        int charNumber = 0;
        switch (c)
        {
            #region lower
            case 'a': charNumber = 0; break;
            case 'b': charNumber = 1; break;
            case 'c': charNumber = 2; break;
            case 'd': charNumber = 3; break;
            case 'e': charNumber = 4; break;
            case 'f': charNumber = 5; break;
            case 'g': charNumber = 6; break;
            case 'h': charNumber = 7; break;
            case 'i': charNumber = 8; break;
            case 'j': charNumber = 9; break;
            case 'k': charNumber = 10; break;
            case 'l': charNumber = 11; break;
            case 'm': charNumber = 12; break;
            case 'n': charNumber = 13; break;
            case 'o': charNumber = 14; break;
            case 'p': charNumber = 15; break;
            case 'q': charNumber = 16; break;
            case 'r': charNumber = 17; break;
            case 's': charNumber = 18; break;
            case 't': charNumber = 19; break;
            case 'u': charNumber = 20; break;
            case 'v': charNumber = 21; break;
            case 'w': charNumber = 22; break;
            case 'x': charNumber = 23; break;
            case 'y': charNumber = 24; break;
            case 'z': charNumber = 25; break;
            #endregion
            // Punctuation shares columns with the digit row. For example, '.' is column 11 and ','
            // is column 27.
            case '.': charNumber = 11; bfo.y = cellWidth; break;
            case '\'': charNumber = 16; bfo.y = cellWidth; break;
            case '!': charNumber = 17; bfo.y = cellWidth; break;
            case '?': charNumber = 22; bfo.y = cellWidth; break;
            case ',': charNumber = 27; bfo.y = cellWidth; break;
            case '0': charNumber = 0; bfo.y = cellWidth; break;
            case '1': charNumber = 1; bfo.y = cellWidth; break;
            case '2': charNumber = 2; bfo.y = cellWidth; break;
            case '3': charNumber = 3; bfo.y = cellWidth; break;
            case '4': charNumber = 4; bfo.y = cellWidth; break;
            case '5': charNumber = 5; bfo.y = cellWidth; break;
            case '6': charNumber = 6; bfo.y = cellWidth; break;
            case '7': charNumber = 7; bfo.y = cellWidth; break;
            case '8': charNumber = 8; bfo.y = cellWidth; break;
            case '9': charNumber = 9; bfo.y = cellWidth; break;
            case ':': charNumber = 12; bfo.y = cellWidth; break;
            case '/': charNumber = 21; bfo.y = cellWidth; break;
            case '-': charNumber = 15; bfo.y = cellWidth; break;
            case '+': charNumber = 19; bfo.y = cellWidth; break;
            case '%': charNumber = 26; bfo.y = cellWidth; break;
        }
        // For example, with cellWidth 16, 'c' gives x 32 and y 0, and '3' gives x 48 and y 16.
        bfo.x = charNumber * cellWidth;
    }
}
