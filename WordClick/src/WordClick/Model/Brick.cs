/*
 * Models the grid of letter bricks in a word game and a scripted demo that plays on it. Brick
 * holds one tile's letter, score, type and selection flags, and draws itself through image caches
 * owned by the Bricks that lays it out. Bricks keeps five column lists whose index 0 is drawn at
 * the top, and inserts new rows there so older bricks are pushed down. It also tracks the order of
 * the local player's selections and scores the selected bricks. DemoMgr steps on a timer, selects
 * bricks spelling WORD and then CLIQ, each followed by a times-two brick, and removes them through
 * WordClick.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace WordClick.Model {
    /// <summary>
    /// A brick's id comes from a static counter unless the caller supplies one. Its letter is kept
    /// as a string, an upper-case letter or "x2", and flag bits record which players have selected
    /// it.
    /// </summary>
    public class Brick {
        /// <summary>
        /// Passing NO_ID to the constructor makes it allocate the next id from s_nextIdM.
        /// </summary>
        public const int NO_ID = -1;
        public const int NO_SCORE = 0;
        /// <summary>
        /// Shared by all bricks; it starts at 1 and only counts up, so a generated id is never
        /// NO_ID.
        /// </summary>
        static private int s_nextIdM = 1;
        /// <summary>
        /// Counts up on every local (Me) selection, giving a global selection order that is used to
        /// sort selected bricks.
        /// </summary>
        static private int s_uniqueSelectionIdM = 0;
        private int idM = NO_ID;
        private string letterM = "A";
        /// <summary>
        /// Stamp taken from s_uniqueSelectionIdM at this brick's latest Me selection; deselecting
        /// does not reset it.
        /// </summary>
        private int uniqueSelectionIdM;
        /// <summary>
        /// 1-based position among the selected letter bricks, drawn on the brick; 0 means no number
        /// is drawn.
        /// </summary>
        private int selectionIdM;
        private Selector selectedByM;
        private int scoreM;
        private Type typeM;
        private RectangleF rectM;
        /// <summary>
        /// The score digit and the selection number use this fraction of the smaller side of the
        /// letter's text rect as font size; for a 50x40 text rect that is 0.32*40 = 12.8 px.
        /// </summary>
        private const float VALUE_RECT_FRACTION = 0.32f;

        /// <summary>
        /// Identifies one rendered brick bitmap. Only the first character of the value is stored,
        /// so "x2" is keyed by 'x', and bricks that look alike share one bitmap.
        /// </summary>
        public struct BrickCacheKey {
            public int heightM;
            public int widthM;
            private Brick.Selector selectedByM;
            private Brick.Type typeM;
            private char value_0_M;

            public BrickCacheKey(int height, int width, Brick.Selector selectedBy, Brick.Type type, string value) {
                heightM = height;
                widthM = width;
                selectedByM = selectedBy;
                typeM = type;
                value_0_M = value[0];
            }

            /// <summary>
            /// Packs the fields into bit ranges: selector shifted by 2, type in the low bits, then
            /// widthM at bit 8, heightM at bit 16 and the char at bit 24. Values wider than 8 bits
            /// spill into neighbouring ranges, which only causes collisions, because Equals
            /// compares each field exactly.
            /// </summary>
            public override int GetHashCode() {
                return (((int)selectedByM) << 2) | (int)typeM | (value_0_M << 24) | (heightM << 16) | (widthM << 8);
            }

            public override bool Equals(object obj) {
                // The GetType test means only another boxed BrickCacheKey can be equal.
                if (obj == null || this.GetType() != obj.GetType())
                    return false;
                BrickCacheKey other = (BrickCacheKey)obj;
                return heightM == other.heightM && widthM == other.widthM && this.selectedByM == other.selectedByM && this.typeM == other.typeM && this.value_0_M == other.value_0_M;
            }
        }

        /// <summary>
        /// Cached bitmap of one selection number, together with the font size and the brick bitmap
        /// it was built for; addSelectionIdImageToCache uses these two to decide whether the bitmap
        /// can be reused.
        /// </summary>
        public struct SelectionIdCacheValue {
            private float emSizeM;
            private int selectionIdM;
            private Image imageM;
            private Image brickImageM;
            public float emSize { get { return emSizeM; } }
            public int selectionId { get { return selectionIdM; } }
            public Image image { get { return imageM; } }
            public Image brickImage { get { return brickImageM; } }
            public SelectionIdCacheValue(int selectionId, float emSize, Image image, Image brickImage) {
                this.emSizeM = emSize;
                this.selectionIdM = selectionId;
                this.imageM = image;
                this.brickImageM = brickImage;
            }
        }

        /// <summary>
        /// Flags, so both players can hold the same brick at once: Me|Opponent is 3.
        /// </summary>
        [Flags]
        public enum Selector {
            None = 0,
            Me = 1,
            Opponent = 2
        }

        /// <summary>
        /// CHAR and DEMO bricks show a letter and are drawn alike. TIMES_TWO shows "x2" and doubles
        /// the score in calculateScore, which adds points only for CHAR bricks.
        /// </summary>
        public enum Type { CHAR, TIMES_TWO, BOMB, DEMO };
        /// <summary>
        /// Created by the first constructor call and shared by every brick; it centres text both
        /// horizontally and vertically.
        /// </summary>
        static private StringFormat drawFormatM = null;
        public int uniqueSelectionId { get { return uniqueSelectionIdM; } }
        public void setSelectionId(int selectionId) { selectionIdM = selectionId; }
        public int id { get { return idM; } }
        public int score { get { return scoreM; } }
        public Brick.Type type { get { return typeM; } }
        public RectangleF rect { get { return rectM; } set { rectM = value; } }

        /// <summary>
        /// Expects a lower-case char, since the callers lower-case it first. The set includes 'y'
        /// and accented forms. The result picks a brick's background colour and keeps
        /// randomizeLetter within vowels or within consonants.
        /// </summary>
        private bool isWovel(char lcChar) {
            bool ret = false;
            switch (lcChar) {
                case 'a': case 'e': case 'i': case 'o': case 'u': case 'y':
                case 'á': case 'ã': case 'ä': case 'å':
                case 'é': case 'ë':
                case 'í': case 'ï':
                case 'ó': case 'õ': case 'ö':
                case 'ú': case 'ü': case 'ý': case 'ÿ':
                case 'ĩ':
                case 'ũ':
                     ret = true;
                     break;
            }
            return ret;
        }
        /// <summary>
        /// For CHAR and DEMO the value is upper-cased. TIMES_TWO shows "x2". Any other type keeps
        /// the default "A". The rect stays empty until Bricks.render lays the brick out.
        /// </summary>
        public Brick(Brick.Type brickType, char value, int score, int id) {
            if (id == NO_ID) {
                idM = s_nextIdM++;
            }
            else {
                idM = id;
            }

            rectM = Rectangle.Empty;
            typeM = brickType;
            if (drawFormatM == null) {
                drawFormatM = new StringFormat();
                drawFormatM.Alignment = StringAlignment.Center;
                drawFormatM.LineAlignment = StringAlignment.Center;
            }

            switch (typeM) {
            case Type.CHAR: case Brick.Type.DEMO:
                // Gives a one-char string; render, the cache key and randomizeLetter all read
                // letterM[0].
                this.letterM = Char.ToUpper(value).ToString(); //Assume single digit
                break;
            case Type.TIMES_TWO:
                    this.letterM = "x2";
                    break;
            }
            this.scoreM = score;
        }
        /// <summary>
        /// Reuses or builds a cached bitmap for this brick's size, selection flags, type and first
        /// letter, and draws it at the button-image rect. For a Me-selected letter brick it then
        /// overlays the selection number, which is cached separately.
        /// </summary>
        internal void render(Graphics inGr, Bricks bricks, float letterEmSize) {
            Image brickImage = null;
            RectangleF rect = WordClick.s_getBtnImageRect(rectM);
            Rectangle imageRect = new Rectangle(0, 0, ((int)Math.Round(rect.Width)), (int)Math.Round(rect.Height));
            // With null graphics and brushes the helper only reports where the letter would go.
            // The size of that text rect sets the score font.
            RectangleF textRect = WordClick.s_renderBtnHelper(null, null, imageRect, letterM, letterEmSize, null, null);
            float cardTypeValueFontSize = Math.Min(textRect.Height, textRect.Width);
            float emSizeVal = VALUE_RECT_FRACTION * cardTypeValueFontSize;

            //brick image
            if (!bricks.brickImageCache.TryGetValue(this.getBrickCacheKey(), out brickImage)) {
                Bitmap canvas = new Bitmap((int)rect.Width, (int)rect.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                using (Graphics gr = Graphics.FromImage(canvas)) {
                    // Grey is the default background. Letters get red for a vowel and blue
                    // otherwise, and a Me selection turns it green. An Opponent selection later
                    // paints the left half red.
                    Image backImage = bricks.lightGreyButton;

                    if (this.typeM == Type.CHAR || this.typeM == Brick.Type.DEMO) {
                        if (isWovel(Char.ToLower(this.letterM[0]))) {
                            backImage = bricks.lightRedButton;
                        }
                        else {
                            backImage = bricks.lightBlueButton;
                        }
                    }
                    if ((selectedByM & Selector.Me) != 0) {
                        backImage = bricks.greenButton;
                    }

                    Brush valueBrush = SystemBrushes.WindowText;
                    WordClick.s_renderBtnHelper(gr, backImage, imageRect, letterM, letterEmSize, valueBrush, null);


                    //draw red side
                    if ((selectedByM & Selector.Opponent) != 0) {
                        // Covers the left half of the brick with the left half of the red button
                        // image.
                        RectangleF destRect = new RectangleF(0, 0, this.rectM.Width / 2, rect.Height);
                        RectangleF srcRect = new RectangleF(0, 0, bricks.redButton.Width / 2, bricks.redButton.Height);
                        gr.DrawImage(bricks.redButton, destRect, srcRect, GraphicsUnit.Pixel);

                        //redraw letter
                        WordClick.s_renderBtnHelper(gr, null, imageRect, letterM, letterEmSize, valueBrush, null);
                    }

                    //draw value in upper right
                    String valueStr = this.scoreM.ToString();
                    Font valueFont = new Font(SystemFonts.DefaultFont.FontFamily, emSizeVal, GraphicsUnit.Pixel);
                    float margin = emSizeVal * 0.1f;
                    SizeF sizeValueText = gr.MeasureString(valueStr, valueFont);
                    // Right-aligns the score to the text rect's right edge, inset by margin, and
                    // bottom-aligns it to the rect's bottom; at emSizeVal 12.8 the margin is 1.28
                    // px.
                    RectangleF dvRect = new RectangleF(textRect.Right - (sizeValueText.Width + margin), textRect.Bottom - sizeValueText.Height, sizeValueText.Width, sizeValueText.Height);
                    gr.DrawString(valueStr, valueFont, valueBrush, dvRect, drawFormatM);
                    valueFont.Dispose();
                }
                // From here the cache owns the bitmap; Bricks.Dispose releases it.
                bricks.brickImageCache.Add(this.getBrickCacheKey(), canvas);
                brickImage = canvas;
            }

            inGr.DrawImage(brickImage, rect.Left, rect.Top);

            // The number is drawn each frame over the cached bitmap, so brick bitmaps do not
            // depend on selection order. Deselected bricks keep an old selectionIdM but fail the
            // Me test here.
            if ((selectedByM & Selector.Me) != 0 && selectionIdM != 0) {
                if (this.type == Brick.Type.CHAR || this.type == Brick.Type.DEMO) {
                    float margin = (float)Math.Round(emSizeVal * 0.1f);
                    // textRect is relative to the brick's own bitmap at (0,0), so the brick's
                    // scene position is added to move it onto the scene.
                    PointF selectionIdPnt = new PointF(margin + this.rectM.Left + textRect.Left, this.rectM.Top + textRect.Top);

                    addSelectionIdImageToCache(inGr, brickImage, rect, selectionIdPnt, bricks, emSizeVal);
                    // Indexing directly is fine because the call above has just made sure there is
                    // an entry for selectionIdM.
                    Image selectIdImage = bricks.selectionIdImageCache[this.selectionIdM].image;
                    inGr.DrawImageUnscaled(selectIdImage, Point.Round(selectionIdPnt));

                }
            }
        }

        /// <summary>
        /// The cache is keyed only by selection number and shared by all bricks. An entry is reused
        /// when the rounded font size matches and it was built for the very same brick bitmap
        /// object. Otherwise a new image is measured and drawn, and the old one is disposed.
        /// </summary>
        private void addSelectionIdImageToCache(Graphics inGr, Image brickImage, RectangleF brickRect, PointF selectionIdPnt, Bricks bricks, float emSize) {
            if (bricks.selectionIdImageCache.ContainsKey(selectionIdM)) {
                SelectionIdCacheValue idCacheValue = bricks.selectionIdImageCache[selectionIdM];
                // For example, sizes 12.4 and 12.6 round to 12 and 13, so the image is rebuilt.
                if (Math.Round(idCacheValue.emSize) == Math.Round(emSize)) {
                    idCacheValue = bricks.selectionIdImageCache[selectionIdM];
                    if (idCacheValue.brickImage == brickImage) {
                        //The selectionId cache already has an image for this index.
                        return;
                    }
                } 
            }

            String idStr = selectionIdM.ToString();
            Bitmap idImage = null;
            using (Font idFont = new Font(SystemFonts.DefaultFont.FontFamily, emSize, GraphicsUnit.Pixel)) {
                SizeF sizeTextId = inGr.MeasureString(idStr, idFont);
                RectangleF idRect = new RectangleF(0, 0, sizeTextId.Width, sizeTextId.Height);
                // The bitmap is sized to the measured string, rounded to whole pixels.
                idImage = new Bitmap((int)Math.Round(idRect.Width), (int)Math.Round(idRect.Height), System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                using (Graphics gr = Graphics.FromImage(idImage)) {
                    gr.DrawString(idStr, idFont, SystemBrushes.WindowText, idRect, drawFormatM);
                }
            }
            // Disposes the previous image for this number before overwriting it, so only one
            // bitmap per number stays alive.
            if (bricks.selectionIdImageCache.ContainsKey(selectionIdM)) {
                SelectionIdCacheValue idCacheValue = bricks.selectionIdImageCache[selectionIdM];
                idCacheValue.image.Dispose();
            }
            bricks.selectionIdImageCache[selectionIdM] = new SelectionIdCacheValue(selectionIdM, (int)emSize, idImage, brickImage);
        }

        /// <summary>
        /// Returns the displayed string, which is "x2" for TIMES_TWO.
        /// </summary>
        internal string getValue() {
            return letterM;
        }

        /// <summary>
        /// Moves to the next brick element and returns false when there is none. Every attribute is
        /// optional, and a missing one leaves the current value. A type string that matches none of
        /// the compared enum names also leaves typeM unchanged. selectedBy is read as integer
        /// flags.
        /// </summary>
        public bool readFromXmlReader(System.Xml.XmlReader xmlReader) {
            bool ret = xmlReader.ReadToFollowing("brick");
            if (ret) {
                if (xmlReader.MoveToAttribute("id")) {
                    // Convert.ToInt32 throws FormatException on non-numeric text. Reading an id
                    // does not advance s_nextIdM.
                    idM = Convert.ToInt32(xmlReader.Value);
                }
                if (xmlReader.MoveToAttribute("type")) {
                    if (xmlReader.Value == Type.BOMB.ToString()) {
                        typeM = Type.BOMB;
                    }
                    if (xmlReader.Value == Type.CHAR.ToString()) {
                        typeM = Type.CHAR;
                    }
                    if (xmlReader.Value == Type.TIMES_TWO.ToString()) {
                        typeM = Type.TIMES_TWO;
                    }
                }
                if (xmlReader.MoveToAttribute("value")) {
                    letterM = xmlReader.Value;
                }
                if (xmlReader.MoveToAttribute("score")) {
                    scoreM = Convert.ToInt32(xmlReader.Value);
                }
                if (xmlReader.MoveToAttribute("selectedBy")) {
                    selectedByM = (Selector)Convert.ToInt32(xmlReader.Value);
                }
            }
            return ret;
        }

        /// <summary>
        /// Writes one element whose attributes match the ones readFromXmlReader reads. selectedBy
        /// is written as the integer of its flags, so both players' selections are kept, while the
        /// selection stamps and numbers are not written.
        /// </summary>
        internal void writeToXmlWriter(System.Xml.XmlWriter xmlWriter) {
            xmlWriter.WriteStartElement("brick");
            xmlWriter.WriteAttributeString("id", this.idM.ToString());
            xmlWriter.WriteAttributeString("type", this.typeM.ToString());
            xmlWriter.WriteAttributeString("value", this.letterM);
            xmlWriter.WriteAttributeString("score", this.scoreM.ToString());
            xmlWriter.WriteAttributeString("selectedBy", ((int)this.selectedByM).ToString());
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Sets or clears only the given flag bits. Only an exact Me selection takes a new stamp,
        /// so re-selecting a brick moves it to the end of the selection order.
        /// </summary>
        internal void setSelected(bool selected, Selector selector) {
            if (selected) {
                selectedByM |= selector;
                if (selector == Selector.Me) {
                    uniqueSelectionIdM = s_uniqueSelectionIdM++;
                }
            }
            else {
                selectedByM &= ~selector;
            }
        }

        internal bool isSelectedByMe() {
            return (selectedByM & Selector.Me) != 0;
        }

        /// <summary>
        /// Built from the current rect size, so resizing the scene produces new cache entries
        /// rather than reusing old bitmaps.
        /// </summary>
        private BrickCacheKey getBrickCacheKey() {
            return new BrickCacheKey((int)rect.Width, (int)rect.Height, selectedByM, this.type, this.letterM);
        }

        /// <summary>
        /// Only CHAR bricks change. The loop draws random letters until one is in the same
        /// vowel/consonant class as the old letter, then takes that letter's score from the
        /// dictionary.
        /// </summary>
        internal void randomizeLetter(Dictionary dictionary) {
            switch (type) {
                case Type.CHAR:
                    bool isOldWovel = isWovel(char.ToLower(letterM[0]));

                    bool isDone = false;
                    while (!isDone) {
                        char newLetter = dictionary.getRandomLetter();
                        if (isOldWovel == isWovel(newLetter)) {
                            isDone = true;
                            this.letterM = Char.ToUpper(newLetter).ToString(); //Assume single digit
                            this.scoreM = dictionary.getLetterValue(newLetter);
                        }
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Holds five columns of bricks, the button images used as backgrounds and the two render
    /// caches, and disposes all the images it holds.
    /// </summary>
    public class Bricks : IDisposable {
        /// <summary>
        /// BRICK_ROWS is the column length at which generateBrickRow refuses to add a row and the
        /// demo restarts.
        /// </summary>
        public const int BRICK_COLS = 5;
        public const int BRICK_ROWS = 7;

        public Image lightRedButton { get; set; }
        public Image lightBlueButton { get; set; }
        public Image greenButton { get; set; }
        public Image redButton { get; set; }
        public Image lightGreyButton { get; set; }
        public Image yellowButton { get; set; }

        public Random randomM;
        /// <summary>
        /// Time of the last addGeneratedRow; in multiplayer, render measures the downward slide
        /// from it.
        /// </summary>
        public DateTime lastAddRowTimeM;
        List<Brick>[] bricksM;
        private Dictionary<Brick.BrickCacheKey, Image> brickImageCacheM;
        private Dictionary<int, Brick.SelectionIdCacheValue> selectionIdImageCacheM;
        public Dictionary<Brick.BrickCacheKey, Image> brickImageCache { get { return brickImageCacheM; } }
        public Dictionary<int, Brick.SelectionIdCacheValue> selectionIdImageCache { get { return selectionIdImageCacheM; } }

        public Bricks() {
            randomM = new Random();
            lastAddRowTimeM = new DateTime(0);
            // One list per column, matching BRICK_COLS; the loops use bricksM.Length.
            bricksM = new List<Brick>[] { new List<Brick>(), new List<Brick>(), new List<Brick>(), new List<Brick>(), new List<Brick>() };
            brickImageCacheM = new Dictionary<Brick.BrickCacheKey, Image>();
            selectionIdImageCacheM = new Dictionary<int, Brick.SelectionIdCacheValue>();
        }

        /// <summary>
        /// Takes the smaller of the column width and a ninth of the scene height, divided by 15
        /// with integer division. For a 500x900 scene: min(100, 100) / 15 = 6.
        /// </summary>
        static internal int s_getBrickMargin(Rectangle sceneRect) {
            int brickHeight = sceneRect.Height / 9;

            int tmpWidth = (sceneRect.Width / BRICK_COLS);
            brickHeight = sceneRect.Height / 9;
            return Math.Min(tmpWidth, brickHeight) / 15;
        }

        /// <summary>
        /// The horizontal margin is the gap between the scene bottom and the bottom button rect,
        /// and the vertical spacing is twice that. Five columns span the button width. Every brick
        /// is then shifted up by descY, which shrinks as the row timer runs, so the grid slides
        /// down until the next row arrives.
        /// </summary>
        public void render(Graphics gr, Rectangle sceneRect, double timeTilAdvance, double advanceInterval, DateTime multiPlayerNow, float letterEmSize, RectangleF btnBottomRect) {
            float bricnMarginX = (float)Math.Round(sceneRect.Bottom - btnBottomRect.Bottom);
            float bricnMarginY = (float)Math.Round((sceneRect.Bottom - btnBottomRect.Bottom) * 2.0f);
            // For example, button width 500 and margin 10 give (500 + 20 - 100) / 5 = 84.
            float brickWidth = (btnBottomRect.Width + 2.0f * bricnMarginX - 2.0f * bricnMarginX * BRICK_COLS) / BRICK_COLS;
            // For example, scene height 900 and margin 10 give (900 - 180) / 9 = 80.
            float brickHeight = (float)Math.Round((sceneRect.Height - 2.0f * bricnMarginX * 9.0f) / 9.0f);

            float left = 0;
            float top = 0;
            double relTimeRemaining = 0.0;
            // A nonzero multiPlayerNow measures progress from the time since the last row;
            // otherwise it comes from the local countdown. Both are clamped to 0..1.
            if (multiPlayerNow.Ticks != 0) {
                relTimeRemaining = Math.Max(0, Math.Min((multiPlayerNow - lastAddRowTimeM).TotalSeconds / advanceInterval, 1));
            }
            else {
                relTimeRemaining = Math.Max(0, Math.Min(1.0 - timeTilAdvance / advanceInterval, 1));
            }
            left = btnBottomRect.Left - bricnMarginX;
            // Progress 0 lifts the bricks a full step, -(80 + 20) = -100 with the figures above;
            // progress 1 gives 0.
            float descY = (float)Math.Round((relTimeRemaining - 1.0) * (brickHeight + 2.0f * bricnMarginX));
            for (int c = 0; c < bricksM.Length; c++) {
                foreach (Brick br in bricksM[c]) {
                    // The rect is stored on the brick so that selectBrickAt hit-tests the
                    // positions last drawn.
                    RectangleF rect = new RectangleF(left + bricnMarginX, (float)Math.Round(sceneRect.Top + top + bricnMarginX), brickWidth, brickHeight);
                    rect.Offset(0.0f, descY);
                    br.rect = rect;
                    br.render(gr, this, letterEmSize);
                    top += brickHeight + bricnMarginY;
                }
                top = 0;
                left += brickWidth + (2.0f * bricnMarginX);
            }
        }



        /// <summary>
        /// Returns the length of the tallest column, 0 when all are empty.
        /// </summary>
        internal int getMaxBricksInRow() {
            int max = 0;
            foreach (List<Brick> brickRow in bricksM) {
                max = Math.Max(max, brickRow.Count);
            }
            return max;
        }

        /// <summary>
        /// Scores for the demo letters. Entries for 'x' become TIMES_TWO bricks with NO_SCORE
        /// instead.
        /// </summary>
        Dictionary<char, int> demoCharToScoreM = new Dictionary<char, int>() { { 'W', 10 }, { 'O', 3 }, { 'R', 2 }, { 'D', 3 }, { 'C', 3 }, { 'L', 2 }, { 'I', 1 }, { 'Q', 10 }, { 'x', 0 } };
        private int currDemoRowM = 0;
        /// <summary>
        /// Alternates between "WORDx" and "CLIQx" on successive calls, wrapping with the modulo.
        /// Each call makes new bricks with fresh ids; letters become DEMO bricks.
        /// </summary>
        internal List<Brick> generateDemoRow() {
            String[] candidateRows = new string[] { "WORDx", "CLIQx" };
            List<Brick> retList = new List<Brick>();
            for (int i = 0; i < BRICK_COLS; i++) {
                Brick retBrick = null;
                if (candidateRows[currDemoRowM][i] == 'x') {
                    retBrick = new Brick(Brick.Type.TIMES_TWO, 'x', Brick.NO_SCORE, Brick.NO_ID);
                }
                else {
                    retBrick = new Brick(Brick.Type.DEMO, candidateRows[currDemoRowM][i], demoCharToScoreM[candidateRows[currDemoRowM][i]], Brick.NO_ID);
                }
                retList.Add(retBrick);
            }
            currDemoRowM = (currDemoRowM + 1) % candidateRows.Length;

            return retList;
        }
        /// <summary>
        /// Returns null when any column already holds 7 bricks or more, unless allowToManyRows is
        /// set. Each brick has a 1 in 35 chance to be TIMES_TWO.
        /// </summary>
        internal List<Brick> generateBrickRow(Dictionary dictionary, bool allowToManyRows) {
            List<Brick> ret = new List<Brick>();
            for (int i = 0; i < bricksM.Length; i++) {
                List<Brick> bricks = bricksM[i];
                if (bricks.Count >= BRICK_ROWS && !allowToManyRows) {
                    ret = null;
                    break;
                }
                Brick.Type brickType = Brick.Type.CHAR;
                // Truncation gives 0 only when NextDouble() is below 1/35.
                if ((int)(randomM.NextDouble() * 35) == 0) {
                    brickType = Brick.Type.TIMES_TWO;
                }
                char letter = dictionary.getRandomLetter();
                Brick brick = new Brick(brickType, letter, dictionary.getLetterValue(letter), Brick.NO_ID);
                ret.Add(brick);
            }
            return ret;
        }

        /// <summary>
        /// Inserts brick i at the top of column i, pushing the rest down. The list needs at least
        /// one brick per column. Also records the time render uses for the slide.
        /// </summary>
        internal void addGeneratedRow(List<Brick> bricks, DateTime now) {
            lastAddRowTimeM = now;
            int i = 0;
            foreach (List<Brick> col in bricksM) {
                col.Insert(0, bricks[i++]);
            }
        }
        /// <summary>
        /// Toggles the Me selection of the first brick whose last drawn rect contains the point,
        /// renumbers the selection order, and returns that brick, or null when none is hit.
        /// </summary>
        internal Brick selectBrickAt(Rectangle sceneRect, Point point) {
            Brick ret = null;
            for (int i = 0; i < bricksM.Length && ret == null; i++) {
                foreach (Brick brick in bricksM[i]) {
                    if (brick.rect.Contains(point)) {
                        ret = brick;
                        brick.setSelected(!brick.isSelectedByMe(), Brick.Selector.Me);
                        updateSelectionOrder();
                        break;
                    }
                }
            }
            return ret;
        }

        /** Sets the order id's used in the brick display to indicate which order the bricks with have been selected in. */
        private void updateSelectionOrder() {
            // Sorts by stamp and numbers from 1, skipping TIMES_TWO bricks; selecting C, x2, A in
            // that order gives C = 1 and A = 2.
            var selectedBricks = getSelectedBricks(Brick.Selector.Me).OrderBy(br => br.uniqueSelectionId);
            int selectionId = 1;
            foreach (Brick br in selectedBricks) {
                if (br.type == Brick.Type.CHAR || br.type == Brick.Type.DEMO) {
                    br.setSelectionId(selectionId++);
                }
            }
        }

        /// <summary>
        /// Finds the brick by id, sets or clears the given flag and renumbers; ret only ends the
        /// search.
        /// </summary>
        internal void selectBrick(int id, bool selected, Brick.Selector selector) {
            Brick ret = null;
            for (int i = 0; i < bricksM.Length && ret == null; i++) {
                foreach (Brick brick in bricksM[i]) {
                    if (brick.id == id) {
                        ret = brick;
                        brick.setSelected(selected, selector);
                        updateSelectionOrder();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Collects every brick whose Me flag is set, sorted by stamp, which gives the order of
        /// selection.
        /// </summary>
        internal List<Brick> getSelectedBricks(Brick.Selector selector) {
            List<Brick> ret = new List<Brick>();
            foreach (List<Brick> bricks in bricksM) {
                foreach (Brick brick in bricks) {
                    if (brick.isSelectedByMe()) {
                        ret.Add(brick);
                    }
                }
            }
            ret = ret.OrderBy(br => br.uniqueSelectionId).ToList();
            return ret;
        }

        /// <summary>
        /// For each column, records the row indices of bricks whose id is in the list, then removes
        /// those indices from the highest down so the lower indices stay valid; indices [1, 3]
        /// remove 3 first, then 1.
        /// </summary>
        internal void removeBricksWithMatchingIds(List<int> selectedBricks) {
            List<int> selectedIndices = new List<int>();
            //The indices of the bricks to remove within this column of bricks

            foreach (List<Brick> bricksColumn in bricksM) {
                int brickRowIndex = 0;
                selectedIndices.Clear();
                foreach (Brick brick in bricksColumn) {
                    foreach (int selectedBrickId in selectedBricks) {
                        if (brick.id == selectedBrickId) {
                            selectedIndices.Add(brickRowIndex);
                        }
                    }
                    brickRowIndex++;
                }

                // Indices were recorded in ascending order, so taking from the end removes the
                // highest first.
                while (selectedIndices.Count != 0) {
                    brickRowIndex = selectedIndices.ElementAt(selectedIndices.Count - 1);
                    selectedIndices.RemoveAt(selectedIndices.Count - 1);
                    bricksColumn.RemoveAt(brickRowIndex);
                }
            }
        }

        internal List<Brick> getAllBricks() {
            List<Brick> ret = new List<Brick>();
            foreach (List<Brick> bricksColumn in bricksM) {
                ret.AddRange(bricksColumn);
            }
            return ret;
        }

        internal void randomizeLetters(Dictionary dictionary) {
            foreach (List<Brick> bricksColumn in bricksM) {
                foreach (Brick brick in bricksColumn) {
                    brick.randomizeLetter(dictionary);
                }
            }
        }

        internal void clear() {
            foreach (List<Brick> bricksColumn in bricksM) {
                bricksColumn.Clear();
            }
        }

        /// <summary>
        /// Adds the scores of selected CHAR bricks plus a length bonus: every second letter adds
        /// charCount/2. Any selected TIMES_TWO doubles the total. For four letters scoring 1, 2, 3,
        /// 1: 7 + 1 + 2 = 10, or 20 with x2. timesTwoScore reports the doubling.
        /// </summary>
        internal int calculateScore(out bool timesTwoScore) {
            int score = 0;
            int multiplier = 1;
            int charCount = 0;
            int lengthScore=0;
            foreach (Brick brick in getSelectedBricks(Brick.Selector.Me)) {
                if (brick.type == Brick.Type.CHAR) {
                    score += brick.score;
                    charCount++;
                    if ((charCount) % 2 == 0) {
                        lengthScore += charCount/2;
                    }
                }
                if (brick.type == Brick.Type.TIMES_TWO) {
                    multiplier = 2;
                }
            }
            timesTwoScore = multiplier == 2;
            return (score+lengthScore) * multiplier;
        }

        /// <summary>
        /// Clears the given flag on every brick; stamps and selection numbers stay as they are.
        /// </summary>
        internal void unselectAll(Brick.Selector selector) {
            foreach (List<Brick> bricksColumn in bricksM) {
                foreach (Brick brick in bricksColumn) {
                    brick.setSelected(false, selector);
                }
            }
        }

        /// <summary>
        /// Disposes each button image and every cached bitmap, then sets the fields to null so a
        /// second call skips them.
        /// </summary>
        public void Dispose() {
            if (greenButton != null) {
                greenButton.Dispose();
                greenButton = null;
            }

            if (lightBlueButton != null) {
                lightBlueButton.Dispose();
                lightBlueButton = null;
            }

            if (lightGreyButton != null) {
                lightGreyButton.Dispose();
                lightGreyButton = null;
            }

            if (lightRedButton != null) {
                lightRedButton.Dispose();
                lightRedButton = null;
            }

            if (redButton != null) {
                redButton.Dispose();
                redButton = null;
            }

            if (yellowButton != null) {
                yellowButton.Dispose();
                yellowButton = null;
            }

            if (brickImageCacheM != null) {
                foreach (Image image in brickImageCacheM.Values) {
                    image.Dispose();
                }
                brickImageCacheM = null;
            }

            if (selectionIdImageCacheM != null) {
                foreach (Brick.SelectionIdCacheValue image in selectionIdImageCacheM.Values) {
                    image.image.Dispose();
                }
                selectionIdImageCacheM = null;
            }
        }

        //These are the bricks that have been pushed above the visible six rows...
        internal List<Brick> getOwerflowingBricks() {
            List<Brick> ret = new List<Brick>();
            foreach (List<Brick> brickCol in bricksM) {
                int idx = 0;
                foreach (Brick brick in brickCol) {
                    // Collects each column's bricks at index BRICK_ROWS - 1 (6) and beyond.
                    if (idx >= BRICK_ROWS - 1) {
                        ret.Add(brick);
                    }
                    idx++;
                }
            }
            return ret;
        }
        Random brickRandomM = new Random();
        /// <summary>
        /// Collects the ids of bricks whose first character equals brickLetter, case-sensitive, so
        /// 'x' matches "x2". It needs at least two matches. reqIndex picks that match in column
        /// order; otherwise Next(1, Count) picks from 1 to Count - 1, e.g. 1 or 2 for three
        /// matches. The chosen brick is selected as Me and its id returned, or -1.
        /// </summary>
        internal int selectRandomBrick(char brickLetter, int reqIndex) {
            int retVal = -1;
            List<int> matches = new List<int>();
            foreach (List<Brick> column in bricksM) {
                foreach (Brick brick in column) {
                    if (brick.getValue()[0] == brickLetter) {
                        matches.Add(brick.id);
                    }
                }
            }
            int minRequiredCards = 2;
            if (matches.Count >= minRequiredCards) {
                int index = reqIndex > -1 ? reqIndex : brickRandomM.Next(1, matches.Count);
                retVal = matches[index];
                selectBrick(retVal, true, Brick.Selector.Me);
            }
            return retVal;
        }
    }

    /// <summary>
    /// A state machine advanced by onTimer, taking one action per ACTION_INTERVAL second: each
    /// letter of WORD, then an x2 brick, then removal of the collected ids, then the same for CLIQ,
    /// and back to WORD. A letter lookup that returns -1 keeps the state, so it is retried on the
    /// next action.
    /// </summary>
    class DemoMgr {
        enum State {
            STOPPED, WAIT_W, WAIT_O, WAIT_R, WAIT_D, WAIT_I1, WAIT_WORD_1, WAIT_C, WAIT_L, WAIT_I, WAIT_Q, WAIT_I2, WAIT_WORD_2
        };
        State stateM;
        DateTime startTimeM;
        /// <summary>
        /// Stays at MaxValue until the first onTimer call schedules an action.
        /// </summary>
        DateTime nextActionTimeM = DateTime.MaxValue;
        double ACTION_INTERVAL = 1.0;
        /// <summary>
        /// Ids of the bricks selected for the current word, handed to removeDemoBricks and then
        /// cleared.
        /// </summary>
        List<int> ids = new List<int>();

        public void reset() {
            stateM = State.STOPPED;
        }

        public void addOneOrTwoDemoRows(DateTime now, Bricks bricks, double remainingSeconds) {
            // When time has run out or a column has reached BRICK_ROWS, the grid is emptied and
            // the demo restarts from WAIT_W.
            if (remainingSeconds <= 0 || bricks.getMaxBricksInRow() >= Bricks.BRICK_ROWS) {
                bricks.clear();
                stateM = State.STOPPED;
            }
            for (AddRow addRow = AddRow.First; addRow <= AddRow.Third; addRow++) {
                // The first row is always added; further rows are added while the tallest column
                // is at most 2. An empty grid grows to 1, then 2, then 3 rows.
                if (addRow == AddRow.First || bricks.getMaxBricksInRow() <= 2) {
                    List<Brick> brickRow = bricks.generateDemoRow();
                    bricks.addGeneratedRow(brickRow, now);
                }
            }
        }

        enum AddRow { First, Second, Third };

        /// <summary>
        /// The first call from STOPPED starts at WAIT_W with the first action one interval later.
        /// After that, each call past nextActionTimeM runs one step and schedules the next.
        /// </summary>
        public void onTimer(DateTime now, WordClick wc) {
            if (stateM == State.STOPPED) {
                stateM = State.WAIT_W;
                nextActionTimeM = now.AddSeconds(ACTION_INTERVAL);
                startTimeM = now;
            }
            if (now > nextActionTimeM) {
                nextActionTimeM = now.AddSeconds(ACTION_INTERVAL);
                switch (stateM) {
                    case State.WAIT_W:
                        // The fixed match indices 1 and 0 pick particular occurrences of W and O
                        // in column order; the other letters use -1 for a random pick.
                        int wBrickId = wc.selectRandomDemoBrick('W', 1);
                        if (wBrickId == -1) {
                            break;
                        }
                        ids.Add(wBrickId);
                        stateM = State.WAIT_O;
                        break;
                    case State.WAIT_O:
                        int oBrickId = wc.selectRandomDemoBrick('O', 0);
                        if (oBrickId == -1) {
                            break;
                        }
                        ids.Add(oBrickId);
                        stateM = State.WAIT_R;
                        break;
                    case State.WAIT_R:
                        int rBrickId = wc.selectRandomDemoBrick('R', -1);
                        if (rBrickId == -1) {
                            break;
                        }
                        ids.Add(rBrickId);
                        stateM = State.WAIT_D;
                        break;
                    case State.WAIT_D:
                        int dBrickId = wc.selectRandomDemoBrick('D', -1);
                        if (dBrickId == -1) {
                            break;
                        }
                        ids.Add(dBrickId);
                        stateM = State.WAIT_I1;
                        break;

                    case State.WAIT_C:
                        int cBrickId = wc.selectRandomDemoBrick('C', -1);
                        if (cBrickId == -1) {
                            break;
                        }
                        ids.Add(cBrickId);
                        stateM = State.WAIT_L;
                        break;
                    case State.WAIT_L:
                        int lBrickId = wc.selectRandomDemoBrick('L', -1);
                        if (lBrickId == -1) {
                            break;
                        }
                        ids.Add(lBrickId);
                        stateM = State.WAIT_I;
                        break;
                    case State.WAIT_I:
                        int iBrickId = wc.selectRandomDemoBrick('I', -1);
                        if (iBrickId == -1) {
                            break;
                        }
                        ids.Add(iBrickId);
                        stateM = State.WAIT_Q;
                        break;
                    case State.WAIT_Q:
                        int qBrickId = wc.selectRandomDemoBrick('Q', -1);
                        if (qBrickId == -1) {
                            break;
                        }
                        ids.Add(qBrickId);
                        stateM = State.WAIT_I2;
                        break;

                    case State.WAIT_I1:
                    case State.WAIT_I2:
                        // Selects an x2 brick and moves on even when the result is -1.
                        int timesTwoBrickId = wc.selectRandomDemoBrick('x', -1);
                        ids.Add(timesTwoBrickId);
                        stateM = stateM == State.WAIT_I1 ? State.WAIT_WORD_1 : State.WAIT_WORD_2;
                        break;

                    case State.WAIT_WORD_1:
                    case State.WAIT_WORD_2:
                        // Removes the word's bricks through WordClick, then moves to the other
                        // word.
                        wc.removeDemoBricks(ids);
                        ids.Clear();
                        stateM = stateM == State.WAIT_WORD_1 ? State.WAIT_C : State.WAIT_W;
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Holds a dictionary name and an output file name. The input stream comes from invoking the
    /// subscribed delegate with the dictionary name; with no subscriber the invocation throws
    /// NullReferenceException.
    /// </summary>
    public class DictInfo {
        public delegate System.IO.Stream InStreamCreationSubmitter(string dictionaryName);
        public string dictionaryNameM;
        public string outFileNameM;
        public event InStreamCreationSubmitter inStreamCreationSubmitterM;
        public System.IO.Stream inStreamCreationSubmitterCaller() {
            return inStreamCreationSubmitterM(dictionaryNameM);
        }

        public DictInfo(string dictionaryName, string outFileName, InStreamCreationSubmitter inStreamCreationSubscriber) {
            this.dictionaryNameM = dictionaryName;
            this.outFileNameM = outFileName;
            // The constructor subscribes exactly one handler; with more subscribers the caller
            // gets the last handler's stream.
            inStreamCreationSubmitterM += inStreamCreationSubscriber;
        }

    }
}
