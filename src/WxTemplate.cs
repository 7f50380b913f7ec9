/*
 * Builds the payloads for WeChat template messages. TemplateMessage carries the recipient,
 * template ID, link, top color and a data object. MessageTemplate's static methods build that data
 * object as an anonymous object: each property name is a field key, and each property value is a
 * TemplateDataItem holding a value and a color.
 */
using System;

namespace MelraBex
{
  /// <summary>
  /// 保存要发送的微信消息
  /// </summary>
  public class TemplateMessage
  {
    /// <summary>
    /// 构造集成对象.
    /// </summary>
    public TemplateMessage()
    {
      // Every new message starts with a red top color unless the caller sets topcolor.
      topcolor = "#FF0000";
    }
		/// <summary>
		/// 接收消息的用户
		/// </summary>
		public string touser { get; set; }
		/// <summary>
		/// 模板ID
		/// </summary>
		public string template_id { get; set; }
    public string url { get; set; }
    public string topcolor { get; set; }
    /// <summary>
    /// 具体对应模板的数据.
    /// </summary>
    public object data { get; set; }
  }
  /// <summary>
  /// 微信推送模板数据用Have Value/Color Pair value替换的项目的对象
  /// </summary>
  public class TemplateDataItem
  {
    /// <summary>
    /// 微信推送数据用Have Value/Color Pair value替换的项目的值
    /// </summary>
    public string value { get; set; }
    /// <summary>
    /// 微信推送数据用Have Value/Color Pair value替换的项目的颜色字符串
    /// </summary>
    public string color { get; set; }
    
    /// <summary>
    /// When no color is passed, the item gets "#173177".
    /// </summary>
    public TemplateDataItem (string v, string c = "#173177")
    {
      value = v;
      color = c;
    }
  }
  /// <summary>
  /// 微信订阅号推送消息模板.
  /// </summary>
  public class MessageTemplate
  {
    public static object NoticeTemplate(String first,
                                        String keyword1,
                                        String keyword2,
                                        String keyword3,
                                        String keyword4,
                                        String remark)
    {
      // The anonymous type's property names are the keys: first, keyword1 to keyword4 and remark.
      // keyword4 is black, keyword1 to keyword3 share one color, and first and remark each get
      // their own.
      object data = new
      {
        first = new TemplateDataItem(first, "#3990eb"),
        keyword1 = new TemplateDataItem(keyword1, "#feb91a"),
        keyword2 = new TemplateDataItem(keyword2, "#feb91a"),
        keyword3 = new TemplateDataItem(keyword3, "#feb91a"),
        keyword4 = new TemplateDataItem(keyword4, "#000000"),
        remark = new TemplateDataItem(remark, "#fe5627"),
      };
      return data;
    }
    /// <summary>
    /// The four-argument overload uses the keys orderMoneySum, orderProductName and a capitalized
    /// Remark. The six-argument overload below produces the same keys and colors as NoticeTemplate.
    /// </summary>
    public static object NoticeOrderPaySuccess(String first , String orderMoneySum ,String orderProductName , String Remark)
    {
      object data = new
      {
        first = new TemplateDataItem(first, "#3990eb"),
        orderMoneySum = new TemplateDataItem(orderMoneySum, "#feb91a"),
        orderProductName = new TemplateDataItem(orderProductName, "#feb91a"),
        Remark = new TemplateDataItem(Remark, "#fe5627")
      };
      return data;
    }
    public static object NoticeOrderPaySuccess(String first,
                                        String keyword1,
                                        String keyword2,
                                        String keyword3,
                                        String keyword4,
                                        String remark)
    {
      object data = new
      {
        first = new TemplateDataItem(first, "#3990eb"),
        keyword1 = new TemplateDataItem(keyword1, "#feb91a"),
        keyword2 = new TemplateDataItem(keyword2, "#feb91a"),
        keyword3 = new TemplateDataItem(keyword3, "#feb91a"),
        keyword4 = new TemplateDataItem(keyword4, "#000000"),
        remark = new TemplateDataItem(remark, "#fe5627"),
      };
      return data;
    }
  }
}
