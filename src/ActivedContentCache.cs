/*
 * Holds a single static page-content cache keyed by string, built through the base container with
 * the name PageContent and settings 30 and 5.
 */
using System.Web;
using System.Web.UI.HtmlControls;

namespace MelraBex
{
    public class ActivedContentCache : ExpirableCacheContainer<string, PageContentData>
    {
        //全局的缓存对象容器
        private static readonly ActivedContentCache _instance = new ActivedContentCache();

        public static ActivedContentCache Cache => _instance;

        public ActivedContentCache()
            : base("PageContent", 30, 5, null)
        {
        }
    }
}
