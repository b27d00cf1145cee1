using System;
using System.Windows.Forms;
using Xunit;

namespace TestComData.Tests
{
    public class FrmProgrammerTests
    {
        // One form a run: CardManager's detection status is shared by every checker thread.
        [Fact]
        public void NumbersEachPresentedCard()
        {
            var path = Card.NewPath();
            Environment.SetEnvironmentVariable("DUALCARD_FILE", path);
            using (var form = new FrmProgrammer())
            {
                var txtPre = form.Controls["txtPre"];
                var txtNew = form.Controls["txtNew"];
                txtNew.Text = "500";
                try
                {
                    Card.Put(path, 41);
                    Assert.True(Card.WaitFor(() => txtNew.Text == "501"));
                    Assert.Equal("41", txtPre.Text);
                    Assert.Equal(500, Card.Number(path));

                    Card.TakeOff(path);
                    Card.PutBlank(path);
                    Assert.True(Card.WaitFor(() => txtNew.Text == "502"));
                    Assert.Equal("0", txtPre.Text);
                    Assert.Equal(501, Card.Number(path));

                    Card.TakeOff(path);
                    ((CheckBox)form.Controls["chkReadOnly"]).Checked = true;
                    Card.Put(path, 7);
                    Assert.True(Card.WaitFor(() => txtPre.Text == "7"));
                    Assert.Equal(7, Card.Number(path));
                    Assert.Equal("502", txtNew.Text);
                }
                finally
                {
                    Card.TakeOff(path);
                }
            }
        }
    }
}
