using System.Web;
using System.Security.Cryptography;
using System.Web.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace MelraBex
{
    class WechatObjects
    {
    }

    /// <summary>
    /// 验证微信签名返回JSON对象
    /// </summary>
    public class WeiXinRetInfo
    {
        /// <summary>
        /// 自定义的记录传回的URL的消息体对象
        /// </summary>
        public base_resp base_resp { get; set; }
        /// <summary>
        /// 需要跳转的地址
        /// </summary>
        public string redirect_url { get; set; }
    }
    /// <summary>
    /// 返回状态的通知码和具体的信息告知
    /// </summary>
    public class base_resp
    {
        /// <summary>
        /// 通知码 0是正常
        /// </summary>
        public string ret { get; set; }
        /// <summary>
        /// 返回的信息 Wrong signature
        /// </summary>
        public string err_msg { get; set; }
    }
    /// <summary>
    /// 被动接受请求收到的实体信息
    /// </summary>
    public class RequestXML
    {
        /// <summary>
        /// 开发者微信号
        /// </summary>
        public string ToUserName { get; set; }
        /// <summary>
        /// 发送方帐号（一个OpenID）
        /// </summary>
        public string FromUserName { get; set; }
        /// <summary>
        /// 消息创建时间 （整型）
        /// </summary>
        public string CreateTime { get; set; }
        /// <summary>
        /// 信息类型
        /// </summary>
        public string MsgType { get; set; }
        /// <summary>
        /// 信息内容
        /// </summary>
        public string Content { get; set; }
        /// <summary>
        /// 位置地址X
        /// </summary>
        public string Location_X { get; set; }
        /// <summary>
        /// 位置地址Y
        /// </summary>
        public string Location_Y { get; set; }
        /// <summary>
        /// 地图类型
        /// </summary>
        public string Scale { get; set; }
        /// <summary>
        /// 地图解释
        /// </summary>
        public string MapInfo { get; set; }
        /// <summary>
        /// 图片URL
        /// </summary>
        public string PicUrl { get; set; }
        /// <summary>
        /// 事件类型
        /// </summary>
        public string Event { get; set; }
        /// <summary>
        /// 事件值
        /// </summary>
        public string EventKey { get; set; }
    }
}
