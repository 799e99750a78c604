/*
 * Maps a nation to a text encoding name fixed at construction: Japan gives Shift_JIS, China gives
 * UTF-8, and any other nation gives iso-8859-1.
 */
namespace MiroLix.Search.AmazonMWS.Feed
{
    public class Charset
    {
        string _encoding = "iso-8859-1";
        
        public Charset(Nation nation)
        {
            if (nation == Nation.Japan)
            {
                _encoding = "Shift_JIS";
                return;
            }
            if (nation == Nation.China)
            {
                _encoding = "UTF-8";
                return;
            }
           _encoding = "iso-8859-1";
        }
        public string Encoding { get { return _encoding; } }
    }
}
