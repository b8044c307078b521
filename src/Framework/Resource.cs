/*
 * Reads the image base URL and the container name from appSettings on every access; a missing key
 * gives null.
 */
using System.Configuration;

namespace Velveria.API
{
    /// <summary>
    /// 리소스 (Web.config appSettings)
    /// </summary>
    public static class Resource
    {
        public static string image_url { get { return ConfigurationManager.AppSettings["image_url"]; } }
        public static string container_name { get { return ConfigurationManager.AppSettings["container_name"]; } }
    }
}
