/*
 * Keeps a stack of modal message boxes, draws the top one and turns touches on it into button
 * results. showMsgBox pushes a new box to the front and raises showCtrlsSubmitterM(false).
 * closeMsgBox removes a box by id and raises showCtrlsSubmitterM(true) once the list is empty.
 * renderMsg paints the top box into a cached bitmap that is rebuilt only when its text, width or
 * click-block state changes, and onTouch maps a point to a button using the same geometry from
 * getRects. All list and cache access goes through one static lock shared by every instance, and
 * click handlers run outside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Imaging;

namespace WordClick.Model
{
    public class WcMsgBoxMgr : IDisposable
    {
        /// <summary>
        /// Index 0 is the box on screen; boxes below it wait until those above them are closed.
        /// </summary>
        public List<WcMsgBox> wcMsgBoxes { get; private set; }

        /// <summary>
        /// Rendered image of the top box in box-local coordinates. A 1x1 bitmap means nothing is
        /// cached, and renderMsg then skips drawing it.
        /// </summary>
        private Bitmap cachedMessageBitmapM = new Bitmap(1, 1, PixelFormat.Format32bppArgb);
        /// <summary>
        /// Message text the cache was drawn for; together with the bitmap width it decides when the
        /// cache is stale.
        /// </summary>
        private string prevMessageStrM = "";
        private StringFormat drawFormatM = new StringFormat();

        /// <summary>
        /// Public so callers can hold the same lock across several calls. It is static, so all
        /// managers share it.
        /// </summary>
        public static object s_lock { get { return s_lockM; } }
        private static object s_lockM = new object();

        public WcMsgBoxMgr()
        {
            wcMsgBoxes = new List<WcMsgBox>();
            drawFormatM.Alignment = StringAlignment.Center;
            drawFormatM.LineAlignment = StringAlignment.Center;
        }

        /// <summary>
        /// Raised with false when a box is shown and with true when the last box closes. It is
        /// invoked without a null check, so a subscriber must be attached before boxes are shown or
        /// closed.
        /// </summary>
        public delegate void ShowCtrlsSubmitter(bool show);
        public event ShowCtrlsSubmitter showCtrlsSubmitterM;

        /// <summary>
        /// Indices into the array from getRects. Btn0 and Btn1 are the left and right halves of the
        /// button row, and SingleBtn spans the whole row.
        /// </summary>
        private enum Area
        {
            Text,
            Btn0,
            Btn1
            , SingleBtn
            , Items
        }

        /// <summary>
        /// Precondition: s_lock locked
        /// </summary>
        public WcMsgBox showMsgBox(string message, string btn1, string btn2, WcMsgBox.ClickHandler onClick)
        {
            lock (s_lockM)
            {
                // The covered box gets a zero show time, so when it is on top again renderMsg
                // restarts its click block as if it were new.
                WcMsgBox wp = wcMsgBoxes.FirstOrDefault();
                if (wp != null)
                {
                    wp.showMsgTime = new DateTime(0);
                }

                wp = new WcMsgBox(message, btn1, btn2, onClick);
                wcMsgBoxes.Insert(0, wp);
                showCtrlsSubmitterM(false);
                return wp;
            }
        }

        public void closeMsgBox(WcMsgBox wcMsgBox)
        {
            if (wcMsgBox != null)
            {
                lock (s_lockM)
                {
                    // Linear search by id. When no box matches, ii ends equal to Count and nothing
                    // is removed.
                    int ii = 0;
                    foreach (WcMsgBox wp in wcMsgBoxes)
                    {
                        if (wp.id == wcMsgBox.id)
                        {
                            break;
                        }
                        ++ii;
                    }
                    if (ii < wcMsgBoxes.Count)
                    {
                        wcMsgBoxes.RemoveAt(ii);
                    }
                    // Checked even when nothing was removed, so closing an unknown box while the
                    // list is empty raises the event again.
                    if (wcMsgBoxes.Count == 0)
                    {
                        showCtrlsSubmitterM(true);
                    }
                }
            }
        }

        /// <summary>
        /// Only the top box reacts, and only once TOUCH_BLOCK_TIME (1.5 s) has passed since its
        /// showMsgTime, which renderMsg sets on first draw. textSize must be the em size passed to
        /// renderMsg, so the hit rectangles match the drawn buttons.
        /// </summary>
        public void onTouch(Point point, Rectangle msgBoxRect, float textSize)
        {
            WcMsgBox.Result result = WcMsgBox.Result.None;
            WcMsgBox wp;

            lock (s_lockM)
            {
                wp = wcMsgBoxes.FirstOrDefault();
                if (wp != null)
                {
                    if (wp.showMsgTime.AddSeconds(TOUCH_BLOCK_TIME) < DateTime.Now)
                    {
                        Rectangle[] rcts = getRects(msgBoxRect, textSize);
                        // The single-button rectangle spans both halves, so a touch on either half
                        // first maps to Btn0 if the box has buttons. It is then changed to Btn1 if
                        // it lands in the right half and the box has a second button.
                        if (rcts[(int)Area.SingleBtn].Contains(point) && wp.btn0.Length != 0)
                        {
                            result = WcMsgBox.Result.Btn0;
                        }
                        if (rcts[(int)Area.Btn1].Contains(point) && wp.btn1.Length != 0)
                        {
                            result = WcMsgBox.Result.Btn1;
                        }
                    }
                }
            }

            // The handler is called outside the lock, so it can call closeMsgBox or showMsgBox
            // without holding s_lock. It is the handler of the box that was touched.
            if (result != WcMsgBox.Result.None)
            {
                wp.callClickHandler(this, result);
            }
        }


        private const float MSG_BOX_BTN_EM_SIZE_FRACTION = .7f;
        private const double TOUCH_BLOCK_TIME = 1.5;

        /// <summary>
        /// Lays out the text area and the button row inside msgBoxRect, with margins scaled by its
        /// width. For a 500 x 300 box at the origin, qtrEdge is 30, the text area is (30, 30, 410,
        /// 210) and btn0YMargin is 10. An em size of 30 gives a font of about 21 px and a row about
        /// 35 px tall at the bottom of the text area. Btn0 starts at x 40 and Btn1 at x 255, each
        /// 185 wide, while SingleBtn starts at x 40 and is 390 wide.
        /// </summary>
        private Rectangle[] getRects(Rectangle msgBoxRect, float wcBtnEmSize)
        {
            float wcBtnSz = wcBtnEmSize * MSG_BOX_BTN_EM_SIZE_FRACTION;
            Rectangle[] rcts = new Rectangle[4];
            Rectangle msgBoxTopRect = msgBoxRect;
            int msgBoxTopWidth = msgBoxRect.Width;
            int qtrEdge = (int)(.06 * msgBoxTopWidth);
            // The text area is inset by one qtrEdge on the left and top and by two on the right
            // and bottom.
            Rectangle textRect = new Rectangle(msgBoxRect.Left + qtrEdge, msgBoxRect.Top + qtrEdge, msgBoxTopRect.Width - 3 * qtrEdge, msgBoxTopRect.Height - 3 * qtrEdge);
            rcts[(int)Area.Text] = textRect;
            int btn0Height = (int)(wcBtnSz / .6f);
            int btn0YMargin = (int)(.02 * msgBoxTopWidth);
            rcts[(int)Area.Btn0] = new Rectangle(textRect.Left + btn0YMargin, textRect.Bottom - btn0Height, textRect.Width / 2 - btn0YMargin * 2, btn0Height);
            rcts[(int)Area.Btn1] = new Rectangle(textRect.Left + textRect.Width / 2 + btn0YMargin * 2, textRect.Bottom - btn0Height, textRect.Width / 2 - btn0YMargin * 2, btn0Height);
            rcts[(int)Area.SingleBtn] = new Rectangle(textRect.Left + btn0YMargin, textRect.Bottom - btn0Height, textRect.Width - btn0YMargin * 2, btn0Height);
            return rcts;
        }

        /// <summary>
        /// Draws the top box at msgBoxRect, or nothing when the list is empty. wcBtnEmSize sets
        /// both the font size and the button row height. backgroundImg fills the box, and btnYes
        /// and btnNo are the images for the first and second buttons.
        /// </summary>
        public void renderMsg(Graphics gr, Rectangle msgBoxRect, float wcBtnEmSize, DateTime now, Image backgroundImg, Image btnYes, Image btnNo)
        {
            lock (s_lockM)
            {
                WcMsgBox wp = wcMsgBoxes.FirstOrDefault();
                if (wp != null)
                {
                    // A zero time means the box has no show time yet. The first draw sets it,
                    // which starts the 1.5 s block that onTouch also checks.
                    if (wp.showMsgTime.Ticks == 0)
                    {
                        // Display the message and block clicks until the touch block time has passed
                        wp.showMsgTime = now;
                        allowClickM = false;
                    }

                    float wcBtnSz = wcBtnEmSize * MSG_BOX_BTN_EM_SIZE_FRACTION;

                    // The cache is rebuilt when the text or width changes. It is also rebuilt once
                    // when the block time has run out while allowClickM is still false, which
                    // redraws the box without the stop image. Between those events each call only
                    // copies the cached bitmap.
                    if (prevMessageStrM != wp.message || msgBoxRect.Width != cachedMessageBitmapM.Width
                                || (!allowClickM && now > wp.showMsgTime.AddSeconds(TOUCH_BLOCK_TIME)))
                    {
                        if (!allowClickM)
                        {
                            if (now > wp.showMsgTime.AddSeconds(TOUCH_BLOCK_TIME))
                            {
                                allowClickM = true;
                            }
                        }

                        // The old bitmap is disposed before it is replaced, so only one cached
                        // image is held at a time.
                        cachedMessageBitmapM.Dispose();
                        prevMessageStrM = wp.message;
                        cachedMessageBitmapM = new Bitmap(msgBoxRect.Width, msgBoxRect.Height, PixelFormat.Format32bppArgb);
                        using (Graphics msgGraphics = Graphics.FromImage(cachedMessageBitmapM))
                        {
                            Rectangle[] rcts = getRects(msgBoxRect, wcBtnEmSize);
                            Rectangle msgRect = msgBoxRect;
                            // msgRect is the box moved to the origin, because drawing goes into
                            // the bitmap, which is copied back to msgBoxRect's top-left corner at
                            // the end.
                            msgRect.Offset(-msgBoxRect.Left, -msgBoxRect.Top);

                            using (Font wcBtnFnt = new Font(SystemFonts.DefaultFont.FontFamily, wcBtnSz, GraphicsUnit.Pixel))
                            {
                                msgGraphics.DrawImage(backgroundImg, msgRect);

                                // While clicks are blocked, the static s_stopImageM is drawn in a
                                // square one tenth of the box width, inset by that size from the
                                // top-left corner. It has to be assigned before a box is first
                                // drawn.
                                if (!allowClickM)
                                {
                                    int chmkSize = msgRect.Width / 10;
                                    Rectangle chmkRect = new Rectangle(msgRect.Left + chmkSize, msgRect.Top + chmkSize, chmkSize, chmkSize);
                                    msgGraphics.DrawImage(s_stopImageM, chmkRect);
                                }

                                Rectangle textRect = rcts[(int)Area.Text];
                                textRect.Offset(-msgBoxRect.Left, -msgBoxRect.Top);
                                msgGraphics.DrawString(wp.message, wcBtnFnt, SystemBrushes.WindowText
                                    , new RectangleF(textRect.Left, textRect.Top, textRect.Width, textRect.Height)
                                    , drawFormatM);
                                // With no first-button text, no buttons are drawn at all.
                                if (wp.btn0.Length != 0)
                                {
                                    // Pass 0 draws the first button with btnYes, in Btn0 when
                                    // there is a second button and across SingleBtn otherwise.
                                    // Pass 1 draws the second button with btnNo, only when its
                                    // text is non-empty.
                                    for (int jj = 0; jj < 2; ++jj)
                                    {
                                        string btnTxt = "";
                                        Rectangle btnRect = rcts[(int)Area.Btn0];
                                        Image btnImg = btnYes;
                                        if (jj == 0)
                                        {
                                            if(wp.btn1.Length != 0)
                                                btnRect = rcts[(int)Area.Btn0];
                                            else
                                                btnRect = rcts[(int)Area.SingleBtn];
                                            btnTxt = wp.btn0;
                                        }
                                        else if (wp.btn1.Length != 0)
                                        {
                                            btnRect = rcts[(int)Area.Btn1];
                                            btnTxt = wp.btn1;
                                            btnImg = btnNo;
                                        }
                                        if (jj == 0 || wp.btn1.Length != 0)
                                        {
                                            btnRect.Offset(-msgBoxRect.Left, -msgBoxRect.Top);
                                            // Deflate to image height which is a square of width = height.
                                            RectangleF btnImgRect = WordClick.s_getBtnImageRect(new RectangleF(btnRect.Left, btnRect.Top, btnRect.Width, btnRect.Height));
                                            WordClick.s_renderBtnHelper(msgGraphics, btnImg, btnImgRect, btnTxt, wcBtnSz, null, null);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // With no box left, the cache drops back to the 1x1 marker, so a large bitmap
                    // is not kept.
                    if (cachedMessageBitmapM.Width != 1)
                    {
                        cachedMessageBitmapM.Dispose();
                        cachedMessageBitmapM = new Bitmap(1, 1, PixelFormat.Format32bppArgb);
                    }
                }

                if (cachedMessageBitmapM.Width > 1)
                {
                    gr.DrawImageUnscaled(cachedMessageBitmapM, new Point(msgBoxRect.Left, msgBoxRect.Top));
                }
            }
        }

        /// <summary>
        /// Assigned by the application; drawn on a box while its clicks are blocked.
        /// </summary>
        public static Image s_stopImageM = null;

        /// <summary>
        /// Tracks only whether the drawn image still shows the block; onTouch checks the time
        /// itself.
        /// </summary>
        private bool allowClickM = false;

        #region IDisposable Members

        private bool disposed = false;

        /// <summary>
        /// Frees the cached bitmap under the lock, so no render is using it at that moment; later
        /// calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if (!disposed)
            {
                lock (s_lockM)
                {
                    disposed = true;
                    cachedMessageBitmapM.Dispose();
                    cachedMessageBitmapM = null;
                }
            }
        }

        #endregion
    }
}
