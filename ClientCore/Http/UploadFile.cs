/*
 * Names one local file for RestHttpHelper.PostFile, which reads FilePath and sends it under the
 * field Parameter.
 */
namespace ClientCore.Http
{
    /// <summary>
    /// 上传的一个文件：Parameter 为表单字段名
    /// </summary>
    public class UploadFile
    {
        public string Parameter { get; set; }

        public string FilePath { get; set; }
    }
}
