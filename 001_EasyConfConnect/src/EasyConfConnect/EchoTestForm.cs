/*
 * A dialog that runs a timed echo check over the main live stream channel. The proceed button
 * first checks the channel's disconnect reason, then queues a heartbeat command and puts the
 * channel into echo-send mode. A one-second timer then counts down. At the midpoint it queues a
 * heartbeat-complete command and switches the channel from sending to receiving. At zero it stops
 * receiving, disposes the timer and marks the ack and complete indicators. The form is shown and
 * hidden through thread-marshalling methods, and it hides itself instead of closing when the user
 * closes it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GlobalSharedDataLib.GalmeTo.Models.Enums;
using EasyConfConnectLibV2.Net.Models;
using System.Timers;

namespace EasyConfConnect
{
    public sealed class EchoTestForm : Form
    {
        private VolumeMeter connMeter;
        private Button proceedButton;
        private ImageCheckBox ackCheckBox;
        private ImageCheckBox heartBeatCheckBox;
        private ImageCheckBox completeCheckBox;
        private Panel resultPanel;
        private Label statusLabel;
        private Label resultLabel;
        private VolumeMeter cxMeter;
        /// <summary>
        /// Status texts indexed by stage: 0 after a reset, 1 while the echo runs, 3 when it
        /// completes and 4 when the channel reports a disconnect; 2 is set to empty.
        /// </summary>
        internal string[] messages = new string[5];
        private object owner = null;

        /// <summary>
        /// Ticks left before the echo finishes. Starting at 11, the midpoint step fires on the
        /// sixth tick and the finish on the eleventh, after which it is reset to 10.
        /// </summary>
        private int countdown = 11;


        private System.ComponentModel.IContainer components = null;

        public EchoTestForm(object owner)
        {
            InitializeComponent();
            this.owner = owner;
            ResetIndicators();
            InitializeMessages();
        }

        public void HideFormSafely()
        {
            // BeginInvoke queues the call on the UI thread and returns at once, so callers on
            // other threads don't block.
            if (InvokeRequired) BeginInvoke(new Action(HideFormSafely));
            else
            {
                Hide();
            }
        }

        public void ShowFormSafely()
        {
            if (InvokeRequired) BeginInvoke(new Action(ShowFormSafely));
            else
            {
                ResetIndicators();
                BringToFront();
                base.Show();
                // Any exception from setting the icon or binding the meters is swallowed, so the
                // form still shows.
                try
                {
                    if (FormEasyConfConnect.main.mainDisplayView != null)
                    {
                        Icon = FormEasyConfConnect.main.mainDisplayView.Icon;
                    }
                    cxMeter.BindVolumeModel(GalmeTo.GlobalObjects._NORRIRAAudio);

                    connMeter.BindVolumeSource(GalmeTo.GlobalObjects._AudioInput);
                }
                catch (Exception)
                {
                }
            }
        }

        private void HandleFormClosing(object sender, FormClosingEventArgs e)
        {
            // A user close is cancelled and turned into a hide so the same instance can be shown
            // again; other close reasons proceed.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                HideFormSafely();
            }
            else Close();
        }

        private void InitializeMessages()
        {
            messages[0] = GalmeTo.GlobalObjects.pt;
            messages[1] = GalmeTo.GlobalObjects.EchoTestRunningText;
            messages[2] = string.Empty;
            messages[3] = GalmeTo.GlobalObjects.pw;
            messages[4] = GalmeTo.GlobalObjects.px;
        }

        private void ResetIndicators()
        {
            heartBeatCheckBox.ForeColor = Color.Black;
            ackCheckBox.ForeColor = Color.Black;
            completeCheckBox.ForeColor = Color.Black;
            heartBeatCheckBox.Checked = false;
            ackCheckBox.Checked = false;
            completeCheckBox.Checked = false;

            proceedButton.Enabled = true;
            resultLabel.Text = messages[0];
            Invalidate();
        }

        private bool CheckConnection()
        {
            EnumDisconnectedReason ReasonOfDisconnection = FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.DisconnectedReason;
            // Any disconnect reason other than NotSet counts as not connected.
            if (ReasonOfDisconnection == EnumDisconnectedReason.NotSet)
            {
                return true;
            }
            else
            {
                resultLabel.Text = messages[4];
                Invalidate();
                return false;
            }
        }

        private bool StartEcho()
        {
            statusLabel.Text = db.pz;
            resultLabel.Text = messages[1];
            Invalidate();

            System.Timers.Timer timer = new System.Timers.Timer(1000d);
            timer.Elapsed += new ElapsedEventHandler(OnCountdownElapsed);
            timer.Start();

            // The command carries an empty payload; the send flag is raised and the receive flag
            // cleared for the first phase.
            FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.AddCommandForControl(new byte[] { }, enumMviStreamingTCP.Heart_BeatMessage);
            FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.SendForECHO = true;
            FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.ReceiveForECHO = false;
            return true;
        }

        private bool MarkEchoComplete()
        {
            completeCheckBox.ForeColor = Color.Green;
            completeCheckBox.Checked = true;
            resultLabel.Text = messages[3];
            Invalidate();
            return true;
        }

        private void OnProceedClick(object sender, EventArgs e)
        {
            ResetIndicators();
            // Disabled for the run; it is re-enabled right away on a failed check, or by the timer
            // when the countdown ends.
            proceedButton.Enabled = false;


            if (CheckConnection())
            {
                heartBeatCheckBox.ForeColor = Color.Green;
                heartBeatCheckBox.Checked = true;
                StartEcho();
            }
            else
            {
                heartBeatCheckBox.ForeColor = Color.Red;
                heartBeatCheckBox.Checked = false;
                proceedButton.Enabled = true;
            }
        }

        public void OnCountdownElapsed(object sender, EventArgs e)
        {
            // The System.Timers timer raises Elapsed on a thread-pool thread, so the handler
            // re-enters itself synchronously on the UI thread before touching controls or the
            // counter.
            if (InvokeRequired) Invoke(new Action(() => OnCountdownElapsed(sender, e)));
            else
            {
                countdown--;

                if (countdown <= 0)
                {
                    proceedButton.Enabled = true;
                    FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.ReceiveForECHO = false;
                    // The timer arrives as sender, so it is cast back here to unhook and dispose
                    // it.
                    System.Timers.Timer timer = (System.Timers.Timer)sender;
                    timer.Elapsed -= new ElapsedEventHandler(OnCountdownElapsed);
                    timer.Dispose();
                    countdown = 10;

                    statusLabel.Text = db.qg;
                    ackCheckBox.ForeColor = Color.Green;
                    ackCheckBox.Checked = true;
                    resultLabel.Text = messages[2];
                    Invalidate();
                    MarkEchoComplete();
                }
                // Midpoint: a heartbeat-complete command is queued, then the echo switches from
                // sending to receiving.
                if (countdown == 5)
                {
                    statusLabel.Text = db.qb;
                    Invalidate();

                    FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.AddCommandForControl(new byte[] { }, enumMviStreamingTCP.Heart_BeatCompleteMessage);
                    FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.SendForECHO = false;
                    FormEasyConfConnect.MainLiveAudioVideoStream.StreamChannel.ReceiveForECHO = true;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            proceedButton = new Button();
            resultPanel = new Panel();
            resultLabel = new Label();
            statusLabel = new Label();
            completeCheckBox = new ImageCheckBox();
            heartBeatCheckBox = new ImageCheckBox();
            ackCheckBox = new ImageCheckBox();
            connMeter = new VolumeMeter();
            cxMeter = new VolumeMeter();
            resultPanel.SuspendLayout();
            SuspendLayout();

            proceedButton.FlatStyle = FlatStyle.Flat;
            proceedButton.Font = new Font(db.aa, 9.25f);
            proceedButton.Location = new Point(196, 23);
            proceedButton.Margin = new Padding(5, 3, 5, 3);
            proceedButton.Name = "btnProceed";
            proceedButton.Size = new Size(299, 101);
            proceedButton.TabIndex = 160;
            proceedButton.Text = db.pr;
            proceedButton.UseVisualStyleBackColor = true;
            proceedButton.Click += new EventHandler(OnProceedClick);

            resultPanel.BorderStyle = BorderStyle.FixedSingle;
            resultPanel.Controls.Add(resultLabel);
            resultPanel.Location = new Point(196, 266);
            resultPanel.Name = "pnlResult";
            resultPanel.Size = new Size(298, 245);
            resultPanel.TabIndex = 169;

            resultLabel.AutoSize = true;
            resultLabel.Font = new Font(db.aa, 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
            resultLabel.Location = new Point(3, 18);
            resultLabel.Name = "lblResult";
            resultLabel.Size = new Size(272, 80);
            resultLabel.TabIndex = 1;
            resultLabel.Text = db.ps;

            statusLabel.AutoSize = true;
            statusLabel.Font = new Font(db.aa, 12.75f);
            statusLabel.Location = new Point(194, 225);
            statusLabel.Name = "label1";
            statusLabel.Size = new Size(35, 20);
            statusLabel.TabIndex = 0;
            statusLabel.Text = db.qg;

            completeCheckBox.Checked = false;
            completeCheckBox.CheckedImage = LocalizedResources.GetBitmapResource1();
            completeCheckBox.CrossImage = LocalizedResources.GetBitmapResource2();
            completeCheckBox.Location = new Point(196, 214);
            completeCheckBox.Name = "lbl3";
            completeCheckBox.RenderingMode = System.Drawing.Text.TextRenderingHint.SystemDefault;
            completeCheckBox.Size = new Size(299, 31);
            completeCheckBox.TabIndex = 168;
            completeCheckBox.Text = GlobalSharedDataLib.GalmeTo.Models.Enums.enumMviStreamingTCP.Heart_BeatCompleteMessage.ToString();
            completeCheckBox.TransparentBackground = false;
            completeCheckBox.Visible = false;

            heartBeatCheckBox.Checked = false;
            heartBeatCheckBox.CheckedImage = LocalizedResources.GetBitmapResource1();
            heartBeatCheckBox.CrossImage = LocalizedResources.GetBitmapResource2();
            heartBeatCheckBox.Location = new Point(196, 130);
            heartBeatCheckBox.Name = "lbl1";
            heartBeatCheckBox.RenderingMode = System.Drawing.Text.TextRenderingHint.SystemDefault;
            heartBeatCheckBox.Size = new Size(299, 31);
            heartBeatCheckBox.TabIndex = 167;
            heartBeatCheckBox.Text = enumMviStreamingTCP.Heart_BeatMessage.ToString();
            heartBeatCheckBox.TransparentBackground = false;

            ackCheckBox.Checked = false;
            ackCheckBox.CheckedImage = LocalizedResources.GetBitmapResource1();
            ackCheckBox.CrossImage = LocalizedResources.GetBitmapResource2();
            ackCheckBox.Location = new Point(196, 172);
            ackCheckBox.Name = "lbl2";
            ackCheckBox.RenderingMode = System.Drawing.Text.TextRenderingHint.SystemDefault;
            ackCheckBox.Size = new Size(299, 31);
            ackCheckBox.TabIndex = 166;
            ackCheckBox.Text = GlobalSharedDataLib.GalmeTo.Models.Enums.enumMviStreamingTCP.Heart_BeatMessage_ACK.ToString();
            ackCheckBox.TransparentBackground = false;

            connMeter.Font = new Font(db.aa, 9.75f);
            connMeter.Location = new Point(106, 23);
            connMeter.Name = "lblCONN";
            connMeter.Size = new Size(82, 488);
            connMeter.Steps = 15;

            connMeter.TabIndex = 1;
            connMeter.Text = enumMviStreamingTCP.Heart_BeatMessage_ACK.ToString();
            connMeter.Volume = 50;

            cxMeter.Font = new Font(db.aa, 9.75f);
            cxMeter.Location = new Point(18, 23);
            cxMeter.Name = "lblCx";
            cxMeter.Size = new Size(82, 488);
            cxMeter.Steps = 15;
            cxMeter.TabIndex = 0;
            cxMeter.Text = enumMviStreamingTCP.Heart_Beat.ToString();
            cxMeter.Volume = 50;

            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;

            ClientSize = new Size(512, 523);
            Controls.Add(resultPanel);
            Controls.Add(statusLabel);
            Controls.Add(completeCheckBox);
            Controls.Add(heartBeatCheckBox);
            Controls.Add(ackCheckBox);
            Controls.Add(proceedButton);
            Controls.Add(connMeter);
            Controls.Add(cxMeter);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "HeartBeatCaptureForm";
            ShowInTaskbar = false;
            Text = "Abrupt Termination verification";
            FormClosing += new FormClosingEventHandler(HandleFormClosing);
            resultPanel.ResumeLayout(false);
            resultPanel.PerformLayout();
            ResumeLayout(false);
            PerformLayout(); 
        }
    }
}
