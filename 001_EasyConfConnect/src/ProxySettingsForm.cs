/*
 * Edits the shared proxy settings in GlobalObjects.topSettings.ProxySettings, writing each change
 * into that object as the user types or clicks, so there is no separate apply step.
 * ShowSingleInstance builds the form, copies the current values into the controls with
 * LoadSettings, then shows the form without blocking. Setting the controls during loading fires
 * their change handlers, which write the same values back.
 */
using EasyConfConnectLibV2.Net.Models;
using GlobalSharedDataLib.GalmeTo.Models;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

public sealed class ProxySettingsForm : System.Windows.Forms.Form
{
    private GroupBox grb_Enable;
	private Label lbl_port;
	private Label lbl_HttpProxyAddress;
	private TextBox txt_HttpProxyPort;
	private TextBox txt_HttpProxyAddress;
	private GroupBox grb_Auth;
	private RadioButton rad_UserAuth;
	private RadioButton rad_ManualAuth;
	private GroupBox grb_AuthFields;
	private TextBox txt_HttpAuthPass;
	private TextBox txt_HttpAuthUser;
	private Label lbl_HttpAuthPass;
	private Label lbl_HttpAuthUser;
	private IContainer components = null;

	public ProxySettingsForm()
	{
		InitializeComponent();
		Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		this.grb_Enable = new System.Windows.Forms.GroupBox();
		this.lbl_port = new System.Windows.Forms.Label();
		this.lbl_HttpProxyAddress = new System.Windows.Forms.Label();
		this.txt_HttpProxyPort = new System.Windows.Forms.TextBox();
		this.txt_HttpProxyAddress = new System.Windows.Forms.TextBox();
		this.grb_Auth = new System.Windows.Forms.GroupBox();
		this.rad_UserAuth = new System.Windows.Forms.RadioButton();
		this.rad_ManualAuth = new System.Windows.Forms.RadioButton();
		this.grb_AuthFields = new System.Windows.Forms.GroupBox();
		this.txt_HttpAuthPass = new System.Windows.Forms.TextBox();
		this.txt_HttpAuthUser = new System.Windows.Forms.TextBox();
		this.lbl_HttpAuthPass = new System.Windows.Forms.Label();
		this.lbl_HttpAuthUser = new System.Windows.Forms.Label();
		this.grb_Enable.SuspendLayout();
		this.grb_Auth.SuspendLayout();
		this.grb_AuthFields.SuspendLayout();
		this.SuspendLayout();
		// 
		// grb_Enable
		// 
		this.grb_Enable.Controls.Add(this.lbl_port);
		this.grb_Enable.Controls.Add(this.lbl_HttpProxyAddress);
		this.grb_Enable.Controls.Add(this.txt_HttpProxyPort);
		this.grb_Enable.Controls.Add(this.txt_HttpProxyAddress);
		this.grb_Enable.Location = new System.Drawing.Point(12, 69);
		this.grb_Enable.Name = "grb_Enable";
		this.grb_Enable.Size = new System.Drawing.Size(518, 85);
		this.grb_Enable.TabIndex = 1;
		this.grb_Enable.TabStop = false;
		this.grb_Enable.Text = "Proxy Address Information";
		// 
		// lbl_port
		// 
		this.lbl_port.AutoSize = true;
		this.lbl_port.Location = new System.Drawing.Point(19, 53);
		this.lbl_port.Name = "lbl_port";
		this.lbl_port.Size = new System.Drawing.Size(100, 13);
		this.lbl_port.TabIndex = 3;
		this.lbl_port.Text = "Proxy Address Port";
		// 
		// lbl_HttpProxyAddress
		// 
		this.lbl_HttpProxyAddress.AutoSize = true;
		this.lbl_HttpProxyAddress.Location = new System.Drawing.Point(19, 27);
		this.lbl_HttpProxyAddress.Name = "lbl_HttpProxyAddress";
		this.lbl_HttpProxyAddress.Size = new System.Drawing.Size(101, 13);
		this.lbl_HttpProxyAddress.TabIndex = 2;
		this.lbl_HttpProxyAddress.Text = "Proxy IP or Domain";
		// 
		// txt_HttpProxyPort
		// 
		this.txt_HttpProxyPort.Location = new System.Drawing.Point(126, 50);
		this.txt_HttpProxyPort.Name = "txt_HttpProxyPort";
		this.txt_HttpProxyPort.Size = new System.Drawing.Size(305, 20);
		this.txt_HttpProxyPort.TabIndex = 1;
		this.txt_HttpProxyPort.TextChanged += delegate (object sender, EventArgs e)
		{
			int port;
			if (int.TryParse(txt_HttpProxyPort.Text, out port))
				GlobalObjects.topSettings.ProxySettings.ProxyPort = port;
		};
		// 
		// txt_HttpProxyAddress
		// 
		this.txt_HttpProxyAddress.Location = new System.Drawing.Point(126, 24);
		this.txt_HttpProxyAddress.Name = "txt_HttpProxyAddress";
		this.txt_HttpProxyAddress.Size = new System.Drawing.Size(305, 20);
		this.txt_HttpProxyAddress.TabIndex = 0;
		this.txt_HttpProxyAddress.TextChanged += new System.EventHandler(this.txt_HttpProxyAddress_TextChanged);
		// 
		// grb_Auth
		// 
		this.grb_Auth.Controls.Add(this.rad_UserAuth);
		this.grb_Auth.Controls.Add(this.rad_ManualAuth);
		this.grb_Auth.Location = new System.Drawing.Point(12, 12);
		this.grb_Auth.Name = "grb_Auth";
		this.grb_Auth.Size = new System.Drawing.Size(518, 51);
		this.grb_Auth.TabIndex = 2;
		this.grb_Auth.TabStop = false;
		this.grb_Auth.Text = "Proxy Authentication Settings";
		// 
		// rad_UserAuth
		// 
		this.rad_UserAuth.AutoSize = true;
		this.rad_UserAuth.Location = new System.Drawing.Point(240, 19);
		this.rad_UserAuth.Name = "rad_UserAuth";
		this.rad_UserAuth.Size = new System.Drawing.Size(157, 17);
		this.rad_UserAuth.TabIndex = 1;
		this.rad_UserAuth.TabStop = true;
		this.rad_UserAuth.Text = "User Provided Authentication";
		this.rad_UserAuth.UseVisualStyleBackColor = true;
		this.rad_UserAuth.CheckedChanged += delegate (object sender, EventArgs e)
		{
			grb_Enable.Enabled = rad_UserAuth.Checked;
			GlobalObjects.topSettings.ProxySettings.UsePreferedProxyAddress = rad_UserAuth.Checked;
		};
		// 
		// rad_ManualAuth
		// 
		this.rad_ManualAuth.AutoSize = true;
		this.rad_ManualAuth.Location = new System.Drawing.Point(22, 19);
		this.rad_ManualAuth.Name = "rad_ManualAuth";
		this.rad_ManualAuth.Size = new System.Drawing.Size(148, 17);
		this.rad_ManualAuth.TabIndex = 0;
		this.rad_ManualAuth.TabStop = true;
		this.rad_ManualAuth.Text = "Manual Provided Settings";
		this.rad_ManualAuth.UseVisualStyleBackColor = true;
		this.rad_ManualAuth.CheckedChanged += delegate (object sender, EventArgs e)
		{
			grb_Enable.Enabled = rad_UserAuth.Checked;
			GlobalObjects.topSettings.ProxySettings.UsePreferedProxyAddress = rad_UserAuth.Checked;
		};
		// 
		// grb_AuthFields
		// 
		this.grb_AuthFields.Controls.Add(this.txt_HttpAuthPass);
		this.grb_AuthFields.Controls.Add(this.txt_HttpAuthUser);
		this.grb_AuthFields.Controls.Add(this.lbl_HttpAuthPass);
		this.grb_AuthFields.Controls.Add(this.lbl_HttpAuthUser);
		this.grb_AuthFields.Location = new System.Drawing.Point(12, 160);
		this.grb_AuthFields.Name = "grb_AuthFields";
		this.grb_AuthFields.Size = new System.Drawing.Size(518, 85);
		this.grb_AuthFields.TabIndex = 3;
		this.grb_AuthFields.TabStop = false;
		this.grb_AuthFields.Text = "Proxy Authentication Credentials";
		// 
		// txt_HttpAuthPass
		// 
		this.txt_HttpAuthPass.Location = new System.Drawing.Point(123, 50);
		this.txt_HttpAuthPass.Name = "txt_HttpAuthPass";
		this.txt_HttpAuthPass.Size = new System.Drawing.Size(305, 20);
		this.txt_HttpAuthPass.TabIndex = 5;
		this.txt_HttpAuthPass.UseSystemPasswordChar = true;
		this.txt_HttpAuthPass.TextChanged += new System.EventHandler(this.txt_HttpAuthPass_TextChanged);
		// 
		// txt_HttpAuthUser
		// 
		this.txt_HttpAuthUser.Location = new System.Drawing.Point(123, 24);
		this.txt_HttpAuthUser.Name = "txt_HttpAuthUser";
		this.txt_HttpAuthUser.Size = new System.Drawing.Size(305, 20);
		this.txt_HttpAuthUser.TabIndex = 4;
		this.txt_HttpAuthUser.TextChanged += new System.EventHandler(this.txt_HttpAuthUser_TextChanged);
		// 
		// lbl_HttpAuthPass
		// 
		this.lbl_HttpAuthPass.AutoSize = true;
		this.lbl_HttpAuthPass.Location = new System.Drawing.Point(19, 53);
		this.lbl_HttpAuthPass.Name = "lbl_HttpAuthPass";
		this.lbl_HttpAuthPass.Size = new System.Drawing.Size(81, 13);
		this.lbl_HttpAuthPass.TabIndex = 1;
		this.lbl_HttpAuthPass.Text = "Authentication PW";
		// 
		// lbl_HttpAuthUser
		// 
		this.lbl_HttpAuthUser.AutoSize = true;
		this.lbl_HttpAuthUser.Location = new System.Drawing.Point(19, 27);
		this.lbl_HttpAuthUser.Name = "lbl_HttpAuthUser";
		this.lbl_HttpAuthUser.Size = new System.Drawing.Size(82, 13);
		this.lbl_HttpAuthUser.TabIndex = 0;
		this.lbl_HttpAuthUser.Text = "Authentication ID";
		// 
		// Proxy_Options
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.ClientSize = new System.Drawing.Size(543, 257);
		this.Controls.Add(this.grb_AuthFields);
		this.Controls.Add(this.grb_Auth);
		this.Controls.Add(this.grb_Enable);
		this.MaximumSize = new System.Drawing.Size(559, 296);
		this.MinimumSize = new System.Drawing.Size(559, 296);
		this.Name = "Proxy_Options";
		this.Text = "Proxy Settings";
		this.grb_Enable.ResumeLayout(false);
		this.grb_Enable.PerformLayout();
		this.grb_Auth.ResumeLayout(false);
		this.grb_Auth.PerformLayout();
		this.grb_AuthFields.ResumeLayout(false);
		this.grb_AuthFields.PerformLayout();
		this.ResumeLayout(false);
	}

	private void txt_HttpProxyAddress_TextChanged(object sender, EventArgs e)
	{
		GlobalObjects.topSettings.ProxySettings.ProxyAddress = txt_HttpProxyAddress.Text;
	}

	private void txt_HttpAuthUser_TextChanged(object sender, EventArgs e)
	{
		GlobalObjects.topSettings.ProxySettings.Username = txt_HttpAuthUser.Text;
	}

	private void txt_HttpAuthPass_TextChanged(object sender, EventArgs e)
	{
		GlobalObjects.topSettings.ProxySettings.Password = txt_HttpAuthPass.Text;
	}


	internal static void ShowSingleInstance(System.Windows.Forms.Form mainFrm)
	{
        foreach (Form obj in mainFrm.OwnedForms)
        {
            if (obj.GetType() == typeof(ProxySettingsForm))
            {
                // An instance that is already open is left as it is and not brought to the front,
                // so no second instance is created.
                return;
            }
        }
        ProxySettingsForm proxy_Options = new ProxySettingsForm
        {
            Owner = mainFrm,
            StartPosition = FormStartPosition.CenterParent
        };
        proxy_Options.LoadSettings(GlobalObjects.topSettings.ProxySettings);
		proxy_Options.TopMost = true;
		proxy_Options.Show();
	}


	/// <summary>
	/// Load all settings if they are in topping settings
	/// </summary> <param name="prox"> represents software generated proxy settings </param>
	private void LoadSettings(ProxySettings prox)
	{
        // Manual is set first. Each radio handler reads rad_UserAuth.Checked, so
        // UsePreferedProxyAddress ends equal to the loaded value whichever handler fires; for
        // example, false stays false.
        rad_ManualAuth.Checked = !prox.UsePreferedProxyAddress;
        rad_UserAuth.Checked = prox.UsePreferedProxyAddress;
		grb_Enable.Enabled = prox.UsePreferedProxyAddress;
        txt_HttpProxyAddress.Text = prox.ProxyAddress;
        // The port handler saves only text that int.TryParse accepts, so non-numeric text leaves
        // the last valid ProxyPort in place.
        txt_HttpProxyPort.Text = prox.ProxyPort.ToString();
		txt_HttpAuthUser.Text = prox.Username;
		txt_HttpAuthPass.Text = prox.Password;
	}
}
