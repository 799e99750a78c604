/*
 * Contract for exporters: Do takes string data, ToCSV holds text.
 */
namespace MiroLix.IO
{    
    public interface IExport
    {
        string ToCSV { get; set; }
        void Do(string[] data);
    }    
}
