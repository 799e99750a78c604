/*
 * Checks that SelectionForm.SelectedArea lists the nations whose check boxes are ticked, in the
 * order they were ticked, and that unticking a box drops its nation.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using MiroLix.Search;
using MiroLix.Search.Amazon;
using Xunit;

namespace MiroLix.Tests
{
    public class SelectionFormTests
    {
        [Fact]
        public void SelectedAreaFollowsTheCheckBoxes()
        {
            using (var form = new SelectionForm())
            {
                CheckBox Box(string name) => (CheckBox)form.Controls.Find(name, true)[0];
                Box("chkUS").Checked = true;
                Box("chkDE").Checked = true;
                Box("chkUS").Checked = false;
                Box("chkFR").Checked = true;
                Assert.Equal(new List<Nation> { Nation.Germany, Nation.France }, form.SelectedArea);
                Box("chkDE").Checked = false;
                // Unticking and reticking Germany moves it after France, so the list keeps the
                // order of ticking rather than a fixed box order.
                Box("chkDE").Checked = true;
                Assert.Equal(new List<Nation> { Nation.France, Nation.Germany }, form.SelectedArea);
            }
        }
    }
}
