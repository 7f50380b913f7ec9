using System;
using MelraBex;

namespace www.marcxml.com
{
    public class HomePage : WebPageLib
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            ProceduresInit();
            OutputStandardPage();
        }

        public override void Header()
        {
            PageSimpleHeader();
            ShowErrorMesssage();
        }

        public override void ShowErrorMesssage()
        {
            if (HasErrorMessage)
            {
                Response.Write(ErrorMessage);
            }
        }

        public override void FootNote()
        {
            Response.Write("</body>\n</html>\n");
        }
    }
}
