/*
 * Hosts a UIEncoding picker on a shown form and checks that SelectedEncoding starts at
 * UIEncoding.Default and then follows the name chosen in its combo box.
 */
using System.Text;
using System.Windows.Forms;
using MiroLix.WinForm;
using Xunit;

namespace MiroLix.Tests
{
    public class UIEncodingTests
    {
        [Fact]
        public void SelectedEncodingIsTheDefaultThenThePickedOne()
        {
            using (var form = new Form())
            {
                var picker = new UIEncoding();
                form.Controls.Add(picker);
                form.Show();
                Assert.Equal(UIEncoding.Default, picker.SelectedEncoding);
                var combo = (ComboBox)picker.Controls.Find("cmbEncoding", true)[0];
                combo.SelectedItem = "shift_jis";
                Assert.Equal("shift_jis", picker.SelectedEncoding);
                // The returned name works with Encoding.GetEncoding; shift_jis resolves to code
                // page 932.
                Assert.Equal(932, Encoding.GetEncoding(picker.SelectedEncoding).CodePage);
            }
        }
    }
}
