using System;
using System.Windows.Forms;
using BrareVex;

namespace BrareVex.Example {
    /// <summary>
    /// A Form holding a HexTextBox and a plain TextBox, so focus can leave the box. Each rejected
    /// paste is written to the console.
    /// </summary>
    static class Program {
        [STAThread]
        static void Main() {
            HexTextBox box = new HexTextBox();
            box.Width = 220;
            box.PasteRejected += (sender, e) => Console.WriteLine(
                "Paste rejected: {0}; original \"{1}\", clipboard \"{2}\", result \"{3}\"",
                e.RejectReason, e.OriginalText, e.ClipboardText, e.TextResult);

            TextBox other = new TextBox();
            other.Top = 40;
            other.Width = 220;

            Form form = new Form();
            form.Text = "HexTextBox";
            form.Controls.Add(box);
            form.Controls.Add(other);
            Application.Run(form);
        }
    }
}
