/*
 * Exercises HexTextBox by showing it on a Form beside a plain TextBox and driving it with window
 * messages. Send builds a Message for the box's handle and invokes the protected WndProc by
 * reflection, and Type pairs the key-down and character messages. Each test asserts text, caret,
 * MaxLength or raised events, and its using block disposes the form. Paste tests set the clipboard
 * first, so they share the system clipboard.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace BrareVex.Tests {
    /// <summary>
    /// One test a job of the control, each with the box shown on a Form beside a plain TextBox.
    /// Under Mono the keyboard and Ctrl+V do not reach WndProc, so the tests send what Windows
    /// sends: WM_KEYDOWN then WM_CHAR for a key, WM_PASTE for a paste.
    /// </summary>
    public class HexTextBoxTests {
        const int WM_KEYDOWN = 0x0100;
        const int WM_CHAR = 0x0102;
        /// <summary>
        /// A new box's text: five groups of four '0' digits joined by hyphens, 24 characters,
        /// matching the MaxLength asserted below.
        /// </summary>
        const string Default = "0000-0000-0000-0000-0000";

        /// <summary>
        /// Returns the form so the caller's using block disposes it. The plain TextBox gives focus
        /// somewhere to go when it leaves the box.
        /// </summary>
        static Form Show(HexTextBox box, out TextBox other) {
            Form form = new Form();
            other = new TextBox();
            form.Controls.Add(box);
            form.Controls.Add(other);
            form.Show();
            return form;
        }

        static void Send(HexTextBox box, int msg, int wParam) {
            Message m = Message.Create(box.Handle, msg, (IntPtr)wParam, IntPtr.Zero);
            object[] args = { m };
            // Looked up on TextBox because WndProc is protected. Invoke dispatches virtually, so
            // the box's most derived WndProc handles the message.
            typeof(TextBox).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(box, args);
        }

        /// <summary>
        /// The Keys value goes as the key-down wParam and the character as the WM_CHAR wParam, in
        /// the order Windows sends them.
        /// </summary>
        static void Type(HexTextBox box, Keys key, char c) {
            Send(box, WM_KEYDOWN, (int)key);
            Send(box, WM_CHAR, c);
        }

        [Fact]
        public void NewBoxShowsCentredDefaultWithMaxLengthFromMask() {
            HexTextBox box = new HexTextBox();
            using(Show(box, out TextBox other)) {
                Assert.Equal(Default, box.Text);
                Assert.Equal(HorizontalAlignment.Center, box.TextAlign);
                Assert.Equal(24, box.MaxLength);
            }
        }

        [Fact]
        public void TypingOverwritesSkipsSeparatorsZeroesOthersAndStopsAtMaxLength() {
            HexTextBox box = new HexTextBox();
            int rejected = 0;
            box.KeyRejected += (s, e) => rejected++;
            using(Show(box, out TextBox other)) {
                box.SelectionStart = 0;
                Type(box, Keys.A, 'a');
                Type(box, Keys.B, 'b');
                Type(box, Keys.D1, '1');
                Type(box, Keys.D2, '2');
                // 'a', 'b', '1' and '2' overwrite positions 0 to 3. The caret then jumps the
                // hyphen at 4 and lands on 5.
                Assert.Equal(5, box.SelectionStart);
                Type(box, Keys.G, 'g');
                Type(box, Keys.D9, '9');
                // 'g' is not hex, so it writes '0' at 5. '9' then goes to 6, giving the second
                // group "0900".
                Assert.Equal("ab12-0900-0000-0000-0000", box.Text);

                box.Select(10, 0);
                // The numeric-keypad key still yields the character '7', which lands at 10, the
                // start of the third group.
                Type(box, Keys.NumPad7, '7');
                Assert.Equal("ab12-0900-7000-0000-0000", box.Text);

                // At the end, 24 equals MaxLength, so the key changes nothing and raises no
                // KeyRejected.
                box.SelectionStart = 24;
                Type(box, Keys.A, 'a');
                Assert.Equal("ab12-0900-7000-0000-0000", box.Text);
                Assert.Equal(0, rejected);

                // Ctrl+C keeps the selection whole for the copy.
                box.Select(0, 4);
                object[] ctrlC = { new KeyEventArgs(Keys.Control | Keys.C) };
                // OnKeyDown is invoked directly with Ctrl+C so the key handling runs without a
                // message.
                typeof(TextBox).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(box, ctrlC);
                Assert.Equal(4, box.SelectionLength);
            }
        }

        [Fact]
        public void TextSetFromCodeIsNormalisedAndRaisesTextChanged() {
            HexTextBox box = new HexTextBox();
            List<string> seen = new List<string>();
            box.TextChanged += (s, e) => seen.Add(box.Text);
            using(Show(box, out TextBox other)) {
                box.Text = "12zz-x";
                // Digit positions keep hex characters and turn others to '0', and the hyphen
                // stays. The text is not padded out to the mask.
                Assert.Equal("1200-0", box.Text);
                Assert.NotEmpty(seen);
                // Every TextChanged handler saw only the normalised text, never the raw "12zz-x".
                Assert.All(seen, text => Assert.Equal("1200-0", text));
            }
        }

        [Fact]
        public void FocusLeavingAnEmptyBoxRefillsTheDefault() {
            HexTextBox box = new HexTextBox();
            using(Show(box, out TextBox other)) {
                box.Focus();
                box.Text = "";
                other.Focus();
                // The box was emptied while focused, and the default comes back only when focus
                // moves to the other control.
                Assert.Equal(Default, box.Text);
            }
        }

        [Fact]
        public void DefaultTextReplacesOnlyTheOldDefaultAndRejectsEmpty() {
            HexTextBox box = new HexTextBox();
            using(Show(box, out TextBox other)) {
                box.DefaultText = "1111-1111-1111-1111-1111";
                Assert.Equal("1111-1111-1111-1111-1111", box.Text);

                box.Text = "abcd-0000-0000-0000-0000";
                box.DefaultText = "2222-2222-2222-2222-2222";
                Assert.Equal("abcd-0000-0000-0000-0000", box.Text);

                // An empty default is refused with ArgumentOutOfRangeException.
                Assert.Throws<ArgumentOutOfRangeException>(() => box.DefaultText = "");
            }
        }

        [Fact]
        public void NewMaskSetsMaxLengthAndRulesNormalisation() {
            HexTextBox box = new HexTextBox();
            using(Show(box, out TextBox other)) {
                box.HexKeyMask = "##-##-##";
                Assert.Equal(8, box.MaxLength);

                box.Text = "1g-z4:x9";
                // At position 5 the ':' is kept as given, while the digit positions turn 'g', 'z'
                // and 'x' to '0'.
                Assert.Equal("10-04:09", box.Text);
            }
        }

        [Fact]
        public void PasteLaysTheClipboardOverTheTextFromTheCaret() {
            HexTextBox box = new HexTextBox();
            int rejected = 0;
            box.PasteRejected += (s, e) => rejected++;
            using(Show(box, out TextBox other)) {
                Clipboard.SetText("ABCDE");
                box.SelectionStart = 0;
                Send(box, HexTextBox.WM_PASTE, 0);
                // The first four characters fill the first group, and the hyphen at 4 is left as
                // it was.
                Assert.Equal("ABCD-0000-0000-0000-0000", box.Text);

                Clipboard.SetText("x9z");
                box.SelectionStart = 10;
                Send(box, HexTextBox.WM_PASTE, 0);
                // At 10, "x9z" becomes "090" over the third group.
                Assert.Equal("ABCD-0000-0900-0000-0000", box.Text);
                Assert.Equal(0, rejected);
            }
        }

        [Fact]
        public void PasteThatCannotBeLaidOutIsBlockedAndReported() {
            HexTextBox box = new HexTextBox();
            List<HexTextBox.PasteEventArgs> rejected = new List<HexTextBox.PasteEventArgs>();
            box.PasteRejected += (s, e) => rejected.Add(e);
            using(Show(box, out TextBox other)) {
                box.Text = "12";
                Clipboard.SetText("x9z");
                box.SelectionStart = 0;
                Send(box, HexTextBox.WM_PASTE, 0);

                Assert.Equal("12", box.Text);
                HexTextBox.PasteEventArgs e = Assert.Single(rejected);
                Assert.Equal("12", e.OriginalText);
                Assert.Equal("x9z", e.ClipboardText);
                // The computed "09" is reported in the event but not applied, so the text stays
                // "12".
                Assert.Equal("09", e.TextResult);
                Assert.Equal(HexTextBox.PasteRejectReasons.Unknown, e.RejectReason);
            }
        }

        [Fact]
        public void IsXDigitTakesOnlyHexDigits() {
            foreach(char c in "09afAF")
                Assert.True(HexTextBox.IsXDigit(c), c.ToString());
            // Characters just outside each hex range, plus space and hyphen, test the boundaries.
            foreach(char c in "/:`g@G -")
                Assert.False(HexTextBox.IsXDigit(c), c.ToString());
        }

        /// <summary>
        /// Exposes the protected OnKeyRejected so a test can raise the event directly.
        /// </summary>
        class RejectingBox : HexTextBox {
            public void Reject(Keys key) {
                this.OnKeyRejected(new KeyRejectedEventArgs(key));
            }
        }

        [Fact]
        public void SubclassRaisesKeyRejectedToCallers() {
            RejectingBox box = new RejectingBox();
            List<Keys> keys = new List<Keys>();
            box.KeyRejected += (s, e) => keys.Add(e.Key);
            using(Show(box, out TextBox other)) {
                box.Reject(Keys.Control | Keys.V);
                Assert.Equal(Keys.Control | Keys.V, Assert.Single(keys));
            }
        }
    }
}
