/*
 * Temporary-file cleanup settings stored by ConfigurationHelper as ClearTempConfiguration.xml
 * under a root named Configuration. They hold a query string and an enable flag that is on by
 * default, and these defaults fill any element missing from the file.
 */
namespace RendaDex.Media.Serialization
{
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "Configuration", IsNullable = false)]
    public class ClearTempConfiguration : ConfigurationHelper<ClearTempConfiguration>
    {
        public ClearTempConfiguration()
        {
            QueryString = "responderId=path&action=gettemporary";
            Enable = true;
        }

        /// <summary>
        /// 获取或设置 清理临时文件查询参数
        /// </summary>
        public string QueryString { get; set; }

        /// <summary>
        /// 获取或设置 是否启用自动清理
        /// </summary>
        public bool Enable { get; set; }
    }
}
