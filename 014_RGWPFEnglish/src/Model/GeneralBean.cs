/*
 * A general three-text holder, Main, Minor and Other, with an index. The text fields default to
 * empty strings, not null.
 */
namespace RG.WPF.English.Model
{
    public class GeneralBean
    {
        public int Index { get; set; }
        public string Main { set; get; } = "";
        public string Minor { set; get; } = "";
        public string Other { set; get; } = "";
        public GeneralBean()
        {
        }
        public GeneralBean(string Main, string Minor)
        {
            this.Main = Main;
            this.Minor = Minor;
        }
    }
}
