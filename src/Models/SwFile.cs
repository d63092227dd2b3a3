/*
 * Holds one entry of the work list: the file's full path, a kind taken from its extension, a
 * processing status and error text, plus the name and status text the grid columns show.
 */
using System.IO;

namespace ReplaceDrawingTemplate.Models
{
    public enum SwFileType
    {
        Other,
        Drw,
        Prt
    }

    public enum SwFileState
    {
        Waiting,
        Success,
        Fail
    }

    /// <summary>
    /// 列表中的一个待处理文件
    /// </summary>
    public class SwFile
    {
        public SwFile(string fullName)
        {
            FullName = fullName;
            // The extension is lower-cased before matching, so a.SLDDRW counts as a drawing; any
            // other extension leaves Type at its default, Other.
            switch (Path.GetExtension(fullName).ToLower())
            {
                case ".slddrw":
                    Type = SwFileType.Drw;
                    break;
                case ".sldprt":
                    Type = SwFileType.Prt;
                    break;
            }
        }

        public string FullName { get; set; }

        public SwFileType Type { get; set; }

        /// <summary>
        /// Starts as Waiting, the enum's default, which State shows as 未处理.
        /// </summary>
        public SwFileState Status { get; set; }

        public string ErrorText { get; set; }

        /// <summary>
        /// 文件名称列显示的文件名
        /// </summary>
        public string Name
        {
            get { return Path.GetFileName(FullName); }
        }

        /// <summary>
        /// 状态列显示的状态
        /// </summary>
        public string State
        {
            get { return Status == SwFileState.Success ? "成功" : Status == SwFileState.Fail ? "失败" : "未处理"; }
        }
    }
}
