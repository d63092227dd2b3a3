// Stand-in for the maker's string helpers (Md.Plugin), which can't be had here. On a Traditional
// Chinese (Big5, code page 950) system the text is converted from Simplified to Traditional Chinese
// through Microsoft.VisualBasic's StrConv. Mono can't do that conversion (StrConv throws
// PlatformNotSupportedException) and no served package does it, so under Mono such a system is
// not served; elsewhere the text stays as it is.
using System.Text;
using System.Windows.Forms;
using Microsoft.VisualBasic;

namespace Md.Plugin
{
    public static class StringOperate
    {
        public static string Big5Convert(this string text)
        {
            if (Encoding.Default.CodePage == 950)
            {
                return Strings.StrConv(text, VbStrConv.TraditionalChinese, 0);
            }
            return text;
        }

        public static DialogResult Alert(string text, string caption = "提示", MessageBoxButtons buttons = MessageBoxButtons.OK,
            MessageBoxIcon icon = MessageBoxIcon.None)
        {
            return MessageBox.Show(text.Big5Convert(), caption.Big5Convert(), buttons, icon);
        }
    }
}
