// Stand-in for the FMessegeBox library, which no registry serves: only what Contact calls,
// handed on to WinForms' MessageBox with right-to-left reading.
using System.Windows.Forms;

namespace FMessegeBox
{
    public enum FMessegeBoxButtons { OK = MessageBoxButtons.OK }

    public enum FMessegeBoxIcons { Information = MessageBoxIcon.Information, Warning = MessageBoxIcon.Warning, Error = MessageBoxIcon.Error }

    public static class FarsiMessegeBox
    {
        public static DialogResult Show(string text, string caption, FMessegeBoxButtons buttons, FMessegeBoxIcons icon)
        {
            return MessageBox.Show(text, caption, (MessageBoxButtons)buttons, (MessageBoxIcon)icon, MessageBoxDefaultButton.Button1, MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign);
        }
    }
}
