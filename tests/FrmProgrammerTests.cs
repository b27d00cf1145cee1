/*
 * Drives FrmProgrammer's polling through three presentations of one image file. On each card the
 * form shows the stored number in txtPre, writes txtNew's value and advances txtNew. With
 * chkChangeKey on it also rewrites block 11. With chkReadOnly on it only reads.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace TestComData.Tests
{
    public class FrmProgrammerTests
    {
        [Fact]
        public void NumbersEachPresentedCard()
        {
            var path = Card.NewPath();
            Environment.SetEnvironmentVariable("DUALCARD_FILE", path);
            using (var form = new FrmProgrammer())
            {
                var txtPre = form.Controls["txtPre"];
                var txtNew = form.Controls["txtNew"];
                // With txtNew at 500, card 41 should show 41, be written with 500, and leave
                // txtNew at 501.
                txtNew.Text = "500";
                try
                {
                    Card.Put(path, 41);
                    Assert.True(Card.WaitFor(() => txtNew.Text == "501"));
                    Assert.Equal("41", txtPre.Text);
                    Assert.Equal(500, Card.Number(path));
                    // chkChangeKey is off, so block 11 keeps its 0xFF key.
                    Assert.Equal(0xFF, Card.Block(path, 11)[0]);

                    Card.TakeOff(path);
                    ((CheckBox)form.Controls["chkChangeKey"]).Checked = true;
                    Card.PutBlank(path);
                    Assert.True(Card.WaitFor(() => txtNew.Text == "502"));
                    // A blank card reads as 0.
                    Assert.Equal("0", txtPre.Text);
                    Assert.Equal(501, Card.Number(path));
                    // Block 11 is polled rather than read once, so the check holds whether the key
                    // write lands before or after txtNew changes.
                    Assert.True(Card.WaitFor(() => Encoding.ASCII.GetString(Card.Block(path, 11), 0, 6) == "123456"));

                    var keyed = File.ReadAllBytes(path);
                    Card.TakeOff(path);
                    ((CheckBox)form.Controls["chkChangeKey"]).Checked = false;
                    ((CheckBox)form.Controls["chkReadOnly"]).Checked = true;
                    // The rekeyed image is put back whole. In read-only mode it shows 501, and
                    // neither the card nor txtNew changes.
                    Card.Put(path, keyed);
                    Assert.True(Card.WaitFor(() => txtPre.Text == "501"));
                    Assert.Equal(501, Card.Number(path));
                    Assert.Equal("502", txtNew.Text);
                }
                finally
                {
                    // Removing the card in finally gives the form's polling time to see it gone
                    // before the form is disposed.
                    Card.TakeOff(path);
                }
            }
        }
    }
}
