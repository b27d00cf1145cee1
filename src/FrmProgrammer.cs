/*
 * A window that numbers cards through a CardManager whose EltarelCard event it handles. For each
 * card the handler shows the number already on it and, unless read-only is checked, writes the
 * number in txtNew and counts that box up. It can also change the card's key. The check boxes
 * steer the handler and the text boxes show its results.
 */
using System;
using System.Windows.Forms;

namespace TestComData
{
    public class FrmProgrammer : System.Windows.Forms.Form
    {
        /// <summary>
        /// Created and subscribed in the constructor; the form reaches the card only through it.
        /// </summary>
        CardManager _card;
        private System.Windows.Forms.TextBox txtPre;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtNew;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtNewValue;
        private System.Windows.Forms.CheckBox chkReadOnly;
        private System.Windows.Forms.CheckBox chkChangeKey;
        private System.ComponentModel.IContainer components = null;

        public FrmProgrammer()
        {
            InitializeComponent();
            // The handler writes text boxes directly; with this check off, WinForms does not throw
            // when EltarelCard is raised off the UI thread.
            CheckForIllegalCrossThreadCalls = false;            
            _card = new CardManager("", true, 100, 0, true, 200);
            _card.EltarelCard += new EventHandler<TestComData.EventArguments.EltarelCardEventArgs>(Card_EltarelCard);
        }

        /// <summary>
        /// For each presented card: shows any error and stops, then shows the old number. Unless
        /// read-only is checked, it writes txtNew and advances it by one, e.g. after writing 41 the
        /// field shows 42. With change key checked, it then changes the card's key.
        /// </summary>
        void Card_EltarelCard(object sender, TestComData.EventArguments.EltarelCardEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(e.cardDataModel.ErrorMessage))
                {
                    MessageBox.Show(e.cardDataModel.ErrorMessage);
                    return;
                }
                txtPre.Text = e.cardDataModel.EltarelUniqueNumber.ToString();
                string msg = "";
                if (!chkReadOnly.Checked)
                {
                    // Convert.ToInt32 throws for non-numeric or out-of-range text in txtNew, and
                    // the catch below shows that message.
                    var response = _card.WriteUniqueNumber(Convert.ToInt32(txtNew.Text), out msg, true);
                    if (response)
                    {
                        txtNewValue.Text = txtNew.Text;
                        // txtNew advances only after a successful write, so after a failed write
                        // the next card gets the same number.
                        txtNew.Text = (Convert.ToInt32(txtNew.Text) + 1).ToString();
                    }
                }
                if (!string.IsNullOrEmpty(msg))
                {
                    MessageBox.Show(msg);
                }
                // Runs whatever chkReadOnly says, so a read-only pass can still change the key.
                if (chkChangeKey.Checked)
                {
                    // Re-keys the number's sector from the master key to the alternate key that
                    // DualiWrapperV2 falls back to, so the card stays readable here.
                    _card.ChangeCardKey("", "123456", out _, out msg);
                    if (!string.IsNullOrEmpty(msg))
                    {
                        MessageBox.Show(msg);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.txtPre = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.txtNew = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.txtNewValue = new System.Windows.Forms.TextBox();
            this.chkReadOnly = new System.Windows.Forms.CheckBox();
            this.chkChangeKey = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // txtPre
            // 
            this.txtPre.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.txtPre.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.txtPre.Location = new System.Drawing.Point(25, 17);
            this.txtPre.Name = "txtPre";
            this.txtPre.ReadOnly = true;
            this.txtPre.Size = new System.Drawing.Size(100, 21);
            this.txtPre.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.label1.Location = new System.Drawing.Point(148, 20);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(92, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "شماره قبلی کارت:";
            // 
            // txtNew
            // 
            this.txtNew.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.txtNew.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.txtNew.Location = new System.Drawing.Point(25, 76);
            this.txtNew.Name = "txtNew";
            this.txtNew.Size = new System.Drawing.Size(100, 21);
            this.txtNew.TabIndex = 0;
            this.txtNew.Text = "1";
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.label2.Location = new System.Drawing.Point(148, 79);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(65, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "شماره آینده:";
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.label3.Location = new System.Drawing.Point(148, 52);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(61, 13);
            this.label3.TabIndex = 3;
            this.label3.Text = "مقدار جدید:";
            // 
            // txtNewValue
            // 
            this.txtNewValue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.txtNewValue.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.txtNewValue.Location = new System.Drawing.Point(25, 49);
            this.txtNewValue.Name = "txtNewValue";
            this.txtNewValue.ReadOnly = true;
            this.txtNewValue.Size = new System.Drawing.Size(100, 21);
            this.txtNewValue.TabIndex = 4;
            // 
            // chkReadOnly
            // 
            this.chkReadOnly.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.chkReadOnly.AutoSize = true;
            this.chkReadOnly.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.chkReadOnly.Location = new System.Drawing.Point(136, 100);
            this.chkReadOnly.Name = "chkReadOnly";
            this.chkReadOnly.Size = new System.Drawing.Size(79, 17);
            this.chkReadOnly.TabIndex = 5;
            this.chkReadOnly.Text = "فقط خواندن";
            this.chkReadOnly.UseVisualStyleBackColor = true;
            // 
            // chkChangeKey
            // 
            this.chkChangeKey.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.chkChangeKey.AutoSize = true;
            this.chkChangeKey.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.chkChangeKey.Location = new System.Drawing.Point(55, 100);
            this.chkChangeKey.Name = "chkChangeKey";
            this.chkChangeKey.Size = new System.Drawing.Size(70, 17);
            this.chkChangeKey.TabIndex = 6;
            this.chkChangeKey.Text = "تغییر کلید";
            this.chkChangeKey.UseVisualStyleBackColor = true;
            // 
            // FrmProgrammer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(293, 120);
            this.Controls.Add(this.chkChangeKey);
            this.Controls.Add(this.chkReadOnly);
            this.Controls.Add(this.txtNewValue);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtNew);
            this.Controls.Add(this.txtPre);
            this.Name = "FrmProgrammer";
            this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.Text = "سیستم شماره گذاری RFID DUALI";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
