/*
 * A clickable tile that shows a still snapshot of a CameraSource, with a coloured status banner
 * over it. A click on the tile or on either child control flips the selection, repaints the
 * banner, notifies selectionChanged subscribers with the new state and refreshes the snapshot.
 * Hover and leave events recolour the banner from isSelected and isLinked, and SetActive sets the
 * linked state from any thread by posting the banner change through BeginInvoke. The mouse
 * handlers attached in the constructor are detached again when the control is disposed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

public sealed class CameraThumbnail : System.Windows.Forms.UserControl
{
    /// <summary>
    /// Subscribers get this tile, its source and the selection state as it stands after the toggle;
    /// they are attached and removed only through AddSelectionChanged and RemoveSelectionChanged.
    /// </summary>
    private event Action<CameraThumbnail, CameraSource, bool> selectionChanged;
    CameraSource cameraSource;
    private System.Windows.Forms.PictureBox pbVideoFrame;
    private System.Windows.Forms.Label lblStatus;

    /// <summary>
    /// Flipped on every click; isLinked changes only through SetActive and ResetState, and wins
    /// over isSelected when OnMouseLeft picks the banner.
    /// </summary>
    bool isSelected = false;
    bool isLinked = false;
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// A width or height of zero or less keeps the designer size of 202x118. The source must be
    /// non-null, because GetSnapshot is called on it straight away.
    /// </summary>
    internal CameraThumbnail(CameraSource source, int width = -1, int height = -1)
    {
        InitializeComponent();
        if (width > 0)
        {
            this.Width = width;
        }

        if (height > 0)
        {
            this.Height = height;
        }

        cameraSource = source;
        SetThumbnail(cameraSource.GetSnapshot());

        this.MouseEnter += OnMouseEntered;
        this.MouseLeave += OnMouseLeft;
        this.Click += OnClicked;

        // The picture box and label cover most of the tile, so they get the same handlers; without
        // this, hovering or clicking over the image would never reach the tile's logic.
        pbVideoFrame.MouseEnter += OnMouseEntered;
        pbVideoFrame.MouseLeave += OnMouseLeft;
        pbVideoFrame.Click += OnClicked;
        lblStatus.MouseEnter += OnMouseEntered;
        lblStatus.MouseLeave += OnMouseLeft;
        lblStatus.Click += OnClicked;


        // Both flags start false, so the tile opens with the grey NOT LIVE banner.
        ShowNotLive();

        
        // Unhooks every handler wired above, so that the tile and its children stop reacting once
        // it is disposed.
        this.Disposed += (object _, EventArgs __) => {
            this.MouseEnter -= OnMouseEntered;
            this.MouseLeave -= OnMouseLeft;
            this.Click -= OnClicked;
            pbVideoFrame.MouseEnter -= OnMouseEntered;
            pbVideoFrame.MouseLeave -= OnMouseLeft;
            pbVideoFrame.Click -= OnClicked;
            lblStatus.MouseEnter -= OnMouseEntered;
            lblStatus.MouseLeave -= OnMouseLeft;
            lblStatus.Click -= OnClicked;
        };
    }

    internal void AddSelectionChanged(Action<CameraThumbnail, CameraSource, bool> a)
    {
        selectionChanged += a;
    }

   
    internal void RemoveSelectionChanged(Action<CameraThumbnail, CameraSource, bool> a)
    {
        selectionChanged -= a;
    }

    /// <summary>
    /// Clears both flags without raising selectionChanged. The banner is redrawn only if the tile
    /// was selected, and even then OnMouseLeft skips the repaint while the pointer is over a child.
    /// </summary>
    internal void ResetState()
    {
        isLinked = false;
        if (isSelected) {
            isSelected = false;
            OnMouseLeft(this, null);
        }
    }

    internal CameraSource GetCameraSource()
    {
        return cameraSource;
    }

    /// <summary>
    /// Runs the full click path (toggle, callback, snapshot), then applies the leave-style banner
    /// so the tile does not keep its hover colour.
    /// </summary>
    internal void SimulateClick()
    {
        OnClicked(this,null);
        OnMouseLeft(this, null);
    }

    /// <summary>
    /// The banner changes only when the linked state actually flips. The change is posted with
    /// BeginInvoke so this method can be called off the UI thread, but the flag itself is assigned
    /// at once, before the queued update runs.
    /// </summary>
    internal void SetActive(bool b)
    {
        if (isLinked != b)
        {
            if (b)
            {
                lblStatus.BeginInvoke(new Action(() => { SetStatus("Linked\nto a\nPresenter", Color.Green, true); }));
            }
            else
            {
                lblStatus.BeginInvoke(new Action(ShowSelected));
            }
        }
        isLinked = b;
    }

    private void OnClicked(object _, EventArgs __)
    {
        // The toggle happens before the callback, so subscribers receive the new state.
        isSelected = !isSelected;
        OnMouseEntered(_, __);
        selectionChanged?.Invoke(this, cameraSource, isSelected);
        SetThumbnail(cameraSource.GetSnapshot());
    }

    private void OnMouseLeft(object _, EventArgs __)
    {
        // Moving the pointer from the tile onto a child raises the tile's MouseLeave; while
        // GetChildAtPoint finds a child under the pointer, the hover banner is kept.
        if (this.GetChildAtPoint(this.PointToClient(Control.MousePosition)) == null)
        {
            if (isLinked)
            {
                SetStatus("Linked\nto a\nPresenter", Color.Green, true);
            }
            else if (isSelected)
            {
                SetStatus("Selected", Color.Orange, true);
            }
            else {
                ShowNotLive();
            }
        }
    }


    private void OnMouseEntered(object _, EventArgs __)
    {
        if (isSelected || isLinked)
        {
            SetStatus("Selected", Color.DarkRed, true);
        }
        else
        {
            // DesktopCapture sources are labelled "Camera"; every other source type is labelled
            // "Attached File".
            string typeName = cameraSource is DesktopCapture ? "Camera\n" : "Attached\nFile\n";
            SetStatus("" + typeName, Color.Orange, true);
        }
    }


    /// <summary>
    /// Takes ownership of newImage and disposes the previous image only after it has been swapped
    /// out, so the PictureBox never holds a disposed bitmap.
    /// </summary>
    internal void SetThumbnail(Bitmap newImage)
    {
        Image oldImage = pbVideoFrame.Image;
        pbVideoFrame.Image = newImage;
        if (oldImage != null) oldImage.Dispose();
    }

    private void OnFrameCaptured(Bitmap newImage)
    {
        try
        {
            SetThumbnail(newImage);
        }
        catch
        {
        }
        cameraSource.RemoveFrameCapturedHandler(OnFrameCaptured);
    }

    /// <summary>
    /// With isBanner true the whole tile takes the colour; with false the tile stays grey and only
    /// the label is coloured. All callers in this class pass true.
    /// </summary>
    private void SetStatus(string text, Color c, Boolean isBanner)
    {
        if (isBanner)
        {
            this.BackColor = c;
        } else
        {
            this.BackColor = Color.Gray;
        }
        this.lblStatus.BackColor = c;
        this.lblStatus.Visible = true;
        this.lblStatus.Text = text;
    }

    private void ShowNotLive()
    {
        this.BackColor = System.Drawing.Color.Gray;
        this.lblStatus.Text = "NOT LIVE";
        this.lblStatus.BackColor = System.Drawing.Color.Gray;
        this.lblStatus.Visible = true;
    }

    private void ShowSelected()
    {
        SetStatus("Selected", Color.Orange, true);
    }


    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
            components.Dispose();
        base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this.pbVideoFrame = new System.Windows.Forms.PictureBox();
        this.lblStatus = new System.Windows.Forms.Label();
        ((System.ComponentModel.ISupportInitialize)(this.pbVideoFrame)).BeginInit();
        this.SuspendLayout();
        // 
        // pbVideoFrame
        // 
        this.pbVideoFrame.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
        this.pbVideoFrame.BackColor = System.Drawing.SystemColors.ControlLight;
        this.pbVideoFrame.Location = new System.Drawing.Point(5, 5);
        this.pbVideoFrame.Margin = new System.Windows.Forms.Padding(5);
        this.pbVideoFrame.Name = "pbVideoFrame";
        this.pbVideoFrame.Size = new System.Drawing.Size(192, 108);
        this.pbVideoFrame.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
        this.pbVideoFrame.TabIndex = 0;
        this.pbVideoFrame.TabStop = false;
        // 
        // status
        // 
        this.lblStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
        this.lblStatus.AutoSize = true;
        this.lblStatus.BackColor = System.Drawing.Color.Red;
        this.lblStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.lblStatus.ForeColor = System.Drawing.Color.White;
        this.lblStatus.Location = new System.Drawing.Point(0, 92);
        this.lblStatus.Margin = new System.Windows.Forms.Padding(0);
        this.lblStatus.Name = "status";
        this.lblStatus.Padding = new System.Windows.Forms.Padding(5, 5, 5, 8);
        this.lblStatus.Size = new System.Drawing.Size(98, 26);
        this.lblStatus.TabIndex = 1;
        this.lblStatus.Text = "Live";
        this.lblStatus.TextAlign = System.Drawing.ContentAlignment.TopCenter;
        this.lblStatus.Visible = false;
        // 
        // ucPresenterItem
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.BackColor = System.Drawing.Color.Gray;
        this.Controls.Add(this.lblStatus);
        this.Controls.Add(this.pbVideoFrame);
        this.Cursor = System.Windows.Forms.Cursors.Hand;
        this.Margin = new System.Windows.Forms.Padding(2);
        this.Name = "ucPresenterItem";
        this.Size = new System.Drawing.Size(202, 118);
        ((System.ComponentModel.ISupportInitialize)(this.pbVideoFrame)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();

    }

    #endregion
}
