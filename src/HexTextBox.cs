using System;
using System.Text;
using System.ComponentModel;
using System.Windows.Forms;

namespace BrareVex {
    [Description("A TextBox that only allows Hex Digits to be entered.")]
    public class HexTextBox : TextBox {
	    public const int WM_PASTE = 0x0302;

        private string defaultText;
        private string hexKeyMask;

        #region Events

        [Category("Behavior"), Description("Occurs whenever a KeyDown event is suppressed.")]
        public event EventHandler<KeyRejectedEventArgs> KeyRejected;
        [Category("Behavior"), Description("Occurs whenever a paste attempt is suppressed.")]
        public event EventHandler<PasteEventArgs> PasteRejected;

        #endregion

        #region Constructors

        /// <summary>
        /// The mask and the default text must have the same layout. Here both are 24 characters:
        /// five groups of four digits joined by four '-'. MaxLength is taken from the mask, so the
        /// user cannot type past it.
        /// </summary>
        public HexTextBox() {
            this.hexKeyMask = "####-####-####-####-####";
            this.TextAlign = HorizontalAlignment.Center;
            this.defaultText = "0000-0000-0000-0000-0000";
            this.Text = this.defaultText;
            this.MaxLength = this.hexKeyMask.Length;
        }

        #endregion

        #region Properties

        [Browsable(true), DefaultValue("0"), Category("Appearance")]
        public string DefaultText {
            // A null or empty value throws. The shown text is replaced only when it still equals
            // the old default, so text the user has entered is kept.
            set {
                string origText = this.defaultText;
                if(this.defaultText != value) {
                    if(!string.IsNullOrEmpty(value)) {
                        this.defaultText = value;
                        if(this.Text == origText)
                            this.Text = this.defaultText;
                    } else {
                        throw new ArgumentOutOfRangeException("value", "The default text cannot be empty.");
                    }
                }
            }
            get { return this.defaultText; }
        }
        /// <summary>
        /// A new mask also sets MaxLength, as the constructor does, so the user cannot type past it.
        /// The current text is left as it is; DefaultText replaces it.
        /// </summary>
        public string HexKeyMask {
            set { this.hexKeyMask = value; this.MaxLength = value.Length; }
            get { return this.hexKeyMask; }
        }

        [Browsable(true), Category("Appearance"), DefaultValue("0123456789"), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override string Text
        {
            set { base.Text = value; }
            get { return base.Text; }
        }
        [DefaultValue(HorizontalAlignment.Center), Category("Appearance")]
        new public HorizontalAlignment TextAlign
        {
            set { base.TextAlign = value; }
            get { return base.TextAlign; }
        }
        new public int MaxLength
        {
            set { base.MaxLength = value; }
            get { return base.MaxLength; }
        }

        #endregion
        
        #region Event Callbacks for I/O
        protected override void OnGotFocus(EventArgs e) {
            base.OnGotFocus(e);
        }

        /// <summary>
        /// Any hex digit key, including the number row and keypad, selects the one character after
        /// the caret so the typed digit overwrites it instead of being inserted. This keeps the
        /// text at the mask length. With Ctrl held the key is a shortcut such as Ctrl+C, and the
        /// selection is left as it is.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e) {
            bool AlphaNumericHex = false;
            if((e.KeyCode >= Keys.D0 && e.KeyCode <= Keys.D9) ||
              (e.KeyCode >= Keys.A && e.KeyCode <= Keys.F) ||
            (e.KeyCode >= Keys.NumPad0 && e.KeyCode <= Keys.NumPad9)) {
                AlphaNumericHex = true;
            }

            if(AlphaNumericHex && !e.Control) {
                // If the caret sits at the end of the text, the selection is empty and the key
                // inserts as usual, but MaxLength still caps the total length.
                this.SelectionLength = 1;
            }

            base.OnKeyDown(e);
        }

        /// <summary>
        /// An empty box is refilled with the default text when focus leaves, so it never stays
        /// blank.
        /// </summary>
        protected override void OnLostFocus(EventArgs e) {
            if(string.IsNullOrEmpty(this.Text)) {
                this.Text = this.defaultText;
            }
            base.OnLostFocus(e);
        }

        /// <summary>
        /// Every position whose mask character is '#' is forced to a hex digit, and anything else
        /// there becomes '0'. Separator positions are left as typed.
        /// </summary>
        protected override void OnTextChanged(EventArgs e) {
            int iHexTest = 0;

            StringBuilder NewText = new StringBuilder(this.Text);
            // Text is indexed in step with the mask, so the mask must be at least as long as any
            // position checked. The loop stops at the mask length, and characters past it are
            // never examined.
            foreach(char TestChar in this.Text) {
                if((hexKeyMask[iHexTest] == '#')) {
                    if(!IsXDigit(TestChar)) {
                        NewText[iHexTest] = '0';
                    }
                }
                iHexTest++;
                if(iHexTest >= hexKeyMask.Length) break;
            }

            // The caret is saved because assigning Text resets it.
            int iSelectionStart = this.SelectionStart;
            this.Text = NewText.ToString();
            // A caret landing on a '-' is moved one place right, so the next overwrite hits a
            // digit rather than the separator.
            if(iSelectionStart >= hexKeyMask.Length)
                this.SelectionStart = hexKeyMask.Length;
            else if((iSelectionStart < hexKeyMask.Length) && (hexKeyMask[iSelectionStart] == '-'))
                this.SelectionStart = iSelectionStart + 1;
            else
                this.SelectionStart = iSelectionStart;
            base.OnTextChanged(e);
        }

        /// <summary>
        ///  We have to override the parent class's window procedure in order to block paste attempts.
        /// </summary>
        /// <param name="m">The message being passed in.</param>
        /// <remarks>
        /// We don't have to worry about threading context here because this function is only executed in
        /// the context of the thread that owns the window.
        /// </remarks>
        protected override void WndProc(ref Message m) {
            // The paste is handled here, before the base window procedure, and returns without the
            // control ever processing the message: CheckPasteValid has put an accepted paste in
            // the text.
            if(m.Msg == WM_PASTE) {
                PasteEventArgs check = CheckPasteValid();
                if(check.RejectReason != PasteRejectReasons.Accepted) {
                    // A zero result tells Windows the message was handled.
                    m.Result = IntPtr.Zero;
                    this.OnPasteRejected(check);
                }
                return;
            }
			base.WndProc(ref m);
		}

        /// <summary>
        /// Clipboard characters are laid onto the current text starting at the caret. Separator
        /// positions keep their character but still use up one clipboard character. With the caret
        /// at 0 and clipboard "ABCDE", positions 0 to 3 become "ABCD". Position 4 is '-', so 'E' is
        /// dropped, and nothing past position 4 changes.
        /// </summary>
        private PasteEventArgs CheckPasteValid() {
            PasteRejectReasons rejectReason = PasteRejectReasons.Accepted;
			String OriginalText = this.Text;
			String ClipboardText = String.Empty;
			String TextResult = String.Empty;

            StringBuilder sb = new StringBuilder(this.Text);
            // Any exception in this block yields Unknown. That covers a failed clipboard read and
            // an index past the end of a text shorter than the mask.
            try {
                ClipboardText = Clipboard.GetText(TextDataFormat.Text);
                if(ClipboardText.Length > 0) {
                    int iSelectionStart = this.SelectionStart;
                    int HexKeyMaskLength = hexKeyMask.Length;
                    // When the caret is already at the end of the mask, nothing is written.
                    if(iSelectionStart != HexKeyMaskLength) {
                        for(int i = iSelectionStart; i < HexKeyMaskLength; i++) {
                            if((i - iSelectionStart) >= (ClipboardText.Length))
                                break;
                            else if((hexKeyMask[i] == '#')) {
                                char TestChar = ClipboardText[i - iSelectionStart];
                                if(IsXDigit(TestChar)) {
                                    sb[i] = TestChar;
                                } else {
                                    sb[i] = '0';
                                }
                            }
                        }
                    }
                }
            } catch {
                rejectReason = PasteRejectReasons.Unknown;
            }
            // Text is assigned only when the paste is accepted, which also runs the
            // OnTextChanged normalisation.
            TextResult = sb.ToString();
            if(rejectReason == PasteRejectReasons.Accepted)
                this.Text = TextResult;
            return new PasteEventArgs(OriginalText, ClipboardText, TextResult, rejectReason);
        }

        /// <summary>
        /// Allows a defined event to be raised whenever a key is rejected by this TextBox class.
        /// </summary>
        /// <param name="e">The event argument containing the rejected key.</param>
        protected virtual void OnKeyRejected(KeyRejectedEventArgs e) {
            // The delegate is copied to a local first, so a handler removed on another thread
            // between the null test and the call cannot cause a null dereference.
            EventHandler<KeyRejectedEventArgs> eh = KeyRejected;
            if(eh != null) eh(this, e);
        }

        /// <summary>
        /// Allows a defined event to be raised whenever a paste attempt fails in this TextBox class.
        /// </summary>
        /// <param name="e">The event argument containing the pasted text.</param>
        protected virtual void OnPasteRejected(PasteEventArgs e) {
            // The delegate is copied to a local first for the same reason as in OnKeyRejected.
            EventHandler<PasteEventArgs> eh = PasteRejected;
            if(eh != null) eh(this, e);
        }
        #endregion

        #region Event Classes
        /// <summary>
        /// Defines the Event Arguments received through a KeyDown event that was rejected.
        /// </summary>
        public class KeyRejectedEventArgs : EventArgs {
            private Keys m_Key;
  
            /// <summary>
            /// Constructor of a rejected key.
            /// </summary>
            /// <param name="key">The key value that was rejected.</param>
            public KeyRejectedEventArgs(Keys key) {
                m_Key = key;
            }
            
            /// <summary>
            /// The keys attempted. This could be single keys or a combination like Ctrl+V.
            /// </summary>
            [ReadOnly(true)]
            public Keys Key {
                get { return m_Key; }
            }
            
            /// <summary>
            /// The printable output for this class.
            /// </summary>
            /// <returns>The class's printable representation.</returns>
            public override string ToString() {
                return string.Format("Rejected Key: {0}", this.Key.ToString());
            }
        }

        /// <summary>
        /// Defines the Event Arguments passed in on a Paste Attempt.
        /// </summary>
        public class PasteEventArgs : EventArgs {
            private string m_OriginalText;
            private string m_ClipboardText;
            private string m_TextResult;
            private PasteRejectReasons m_RejectReason;

            /// <summary>
            /// Constructor for a paste which takes all of the TextBox information.
            /// </summary>
            /// <param name="originalText">The TextBox's .Text property before the paste.</param>
            /// <param name="clipboardText">The text that the user attempted to paste.</param>
            /// <param name="textResult">The text that would have resulted had the paste succeeded.</param>
            /// <param name="rejectReason">The reason that the paste failed.</param>
            public PasteEventArgs(string originalText, string clipboardText, string textResult, PasteRejectReasons rejectReason) {
                m_OriginalText = originalText;
                m_ClipboardText = clipboardText;
                m_TextResult = textResult;
                m_RejectReason = rejectReason;
            }

            /// <summary>
            /// The original text from the TextBox.Text (at the start of the Paste event).
            /// </summary>
            [ReadOnly(true)]
            public string OriginalText {
                get { return m_OriginalText; }
            }

            /// <summary>
            /// The text from the clipboard (whatever was attempted to be pasted).
            /// </summary>
            [ReadOnly(true)]
            public string ClipboardText {
                get { return m_ClipboardText; }
            }
        
            /// <summary>
            /// The text that would be the result of a successful paste.
            /// </summary>
            [ReadOnly(true)]
            public string TextResult {
                get { return m_TextResult; }
            }

            /// <summary>
            /// The reason that the paste was rejected.
            /// </summary>
            [ReadOnly(true)]
            public PasteRejectReasons RejectReason {
                get { return m_RejectReason; }
            }

            /// <summary>
            /// The printable representation of this class.
            /// </summary>
            /// <returns>A printable representation of this class.</returns>
            public override string ToString() {
                return string.Format("Rejected reason: {0}", this.RejectReason.ToString());
            }    
        }

        /// <summary>
        /// Allows different responses in creating states for the requested paste.
        /// </summary>
        public enum PasteRejectReasons {
            Unknown = 0,
            NoData = 1,
            InvalidCharacter = 2,
            Accepted = 3,
        }
        #endregion
        
        #region Helper functions
        /// <summary>
        /// This function simply tests to determine if the passed character is a hex digit type.
        /// </summary>
        /// <param name="c">character we are testing</param>
        public static bool IsXDigit(char c) {

            if('0' <= c && c <= '9')
                return true;

            if('a' <= c && c <= 'f')
                return true;

            if('A' <= c && c <= 'F')
                return true;
                
            return false;
        }
        #endregion
    }
}
