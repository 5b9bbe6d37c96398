/*
 * Pushes Windows Forms updates onto the thread that owns each control, and adds a small
 * rectangle-with-scale holder. Every ThreadSafeUi method has the same shape. When InvokeRequired
 * is true, it wraps a call to itself in a delegate and hands that to the control. The repeat call
 * then runs on the owning thread, sees InvokeRequired false, and does the work in the else branch.
 * The combo-box, focus and anchor methods use Invoke, so the caller waits until the update has run
 * and exceptions come back to the caller. The rest use BeginInvoke, which returns at once, so an
 * exception they cause is raised on the UI thread instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

/// <summary>
/// Holds no state of its own, so calls from several worker threads share only the controls they are
/// given.
/// </summary>
public static class ThreadSafeUi
{
    /// <summary>
    /// Replaces all items and then sets the editable text, which does not have to match any item.
    /// Because it uses Invoke, the list is already filled when this returns.
    /// </summary>
    public static void SetComboItemsWithText(System.Collections.Generic.IEnumerable<object> values, System.Windows.Forms.ComboBox cbx, string def)
    {
        bool invokeRequired = cbx.InvokeRequired;
        if (invokeRequired)
        {
            // The delegate runs on the UI thread, so values is enumerated there and not on the
            // caller's thread. A lazy sequence therefore runs its code on the UI thread.
            cbx.Invoke(new Action(delegate () { SetComboItemsWithText(values, cbx, def); }));
        }
        else
        {
            // Clearing first makes AddRange replace the list instead of appending to it, and
            // ToArray enumerates values once. For example, values {"a","b"} with def "x" leaves
            // two items and the text x.
            cbx.Items.Clear();
            cbx.Items.AddRange(values.ToArray<object>());
            cbx.Text = def;
        }
    }
    /// <summary>
    /// Selects def by matching it against the new items. A null def skips the assignment, which
    /// leaves the selection that Clear reset.
    /// </summary>
    public static void SetComboItemsAndSelect(System.Collections.Generic.IEnumerable<object> values, System.Windows.Forms.ComboBox cbx, object def)
    {
        bool invokeRequired = cbx.InvokeRequired;
        if (invokeRequired)
        {
            cbx.Invoke(new Action(delegate () { SetComboItemsAndSelect(values, cbx, def); }));
        }
        else
        {
            cbx.Items.Clear();
            cbx.Items.AddRange(values.ToArray<object>());
            if (def != null)
                cbx.SelectedItem = def;                
        }
    }
    /// <summary>
    /// def is an index into the new items, and -1 or below skips selection. For example, three
    /// values with def 2 select the third item. An index at or beyond the item count makes ComboBox
    /// throw ArgumentOutOfRangeException, which Invoke passes back to the caller.
    /// </summary>
    public static void SetComboItemsAndIndex(System.Collections.Generic.IEnumerable<object> values, System.Windows.Forms.ComboBox cbx, int def)
    {
        bool invokeRequired = cbx.InvokeRequired;
        if (invokeRequired)
        {
            cbx.Invoke(new Action(delegate () { SetComboItemsAndIndex(values, cbx, def); }));
        }
        else
        {
            cbx.Items.Clear();
            cbx.Items.AddRange(values.ToArray<object>());
            if (def > -1)
                cbx.SelectedIndex = def;
        }
    }
    /// <summary>
    /// Posts the add with BeginInvoke, so c may not yet be a child of p when this returns.
    /// </summary>
    public static void AddControlSafe(System.Windows.Forms.Control p, System.Windows.Forms.Control c)
    {
        bool invokeRequired = p.InvokeRequired;
        if (invokeRequired)
        {
            p.BeginInvoke(new Action(delegate () { AddControlSafe(p, c); }));
        }
        else
        {
            p.Controls.Add(c);
        }
    }
    public static void RemoveControlSafe(System.Windows.Forms.Control p, System.Windows.Forms.Control c)
    {
        bool invokeRequired = p.InvokeRequired;
        if (invokeRequired)
        {
            p.BeginInvoke(new Action(delegate () { RemoveControlSafe(p, c); }));
        }
        else
        {
            // ControlCollection.Remove ignores a control that is not a child of p, and it leaves c
            // undisposed.
            p.Controls.Remove(c);
        }
    }
    public static void ClearControlsSafe(System.Windows.Forms.Control c)
    {
        bool invokeRequired = c.InvokeRequired;
        if (invokeRequired)
        {
            c.BeginInvoke(new Action(delegate () { ClearControlsSafe(c); }));
        }
        else
        {
            // Controls.Clear detaches every child without disposing them.
            c.Controls.Clear();
        }
    }
    public static void RemoveTabPageSafe(System.Windows.Forms.TabControl tc, System.Windows.Forms.TabPage tp)
    {
        bool invokeRequired = tc.InvokeRequired;
        if (invokeRequired)
        {
            tc.BeginInvoke(new Action(delegate () { RemoveTabPageSafe(tc, tp); }));
        }
        else
        {
            tc.TabPages.Remove(tp);
        }
    }
    public static void SetControlLeftSafe(int v, System.Windows.Forms.Control c)
    {
        bool invokeRequired = c.InvokeRequired;
        if (invokeRequired)
        {
            c.BeginInvoke(new Action(delegate () { SetControlLeftSafe(v, c); }));
        }
        else
        {
            c.Left = v;
        }
    }
    /// <summary>
    /// ProgressBar.Value must lie within Minimum..Maximum, or the setter throws
    /// ArgumentOutOfRangeException on the UI thread. To go past the current Maximum, call
    /// SetProgressMaximumSafe first. For example, with Maximum 100, Value 150 fails; after Maximum
    /// 200, Value 150 succeeds.
    /// </summary>
    public static void SetProgressValueSafe(System.Windows.Forms.ProgressBar pb, int v)
    {
        bool invokeRequired = pb.InvokeRequired;
        if (invokeRequired)
        {
            pb.BeginInvoke(new Action(delegate () { SetProgressValueSafe(pb, v); }));
        }
        else
        {
            pb.Value = v;
        }
    }
    public static void SetProgressMaximumSafe(System.Windows.Forms.ProgressBar pb, int v)
    {
        bool invokeRequired = pb.InvokeRequired;
        if (invokeRequired)
        {
            pb.BeginInvoke(new Action(delegate () { SetProgressMaximumSafe(pb, v); }));
        }
        else
        {
            pb.Maximum = v;
        }
    }
    /// <summary>
    /// The speed is the delay in milliseconds between marquee steps, and it only shows when the
    /// bar's Style is Marquee.
    /// </summary>
    public static void SetProgressMarqueeSpeedSafe(System.Windows.Forms.ProgressBar pb, int v)
    {
        bool invokeRequired = pb.InvokeRequired;
        if (invokeRequired)
        {
            pb.BeginInvoke(new Action(delegate () { SetProgressMarqueeSpeedSafe(pb, v); }));
        }
        else
        {
            pb.MarqueeAnimationSpeed = v;
        }
    }
    public static void SetControlTopSafe(int v, System.Windows.Forms.Control c)
    {
        bool invokeRequired = c.InvokeRequired;
        if (invokeRequired)
        {
            c.BeginInvoke(new Action(delegate () { SetControlTopSafe(v, c); }));
        }
        else
        {
            c.Top = v;
        }
    }
    public static void SetControlWidthSafe(int v, System.Windows.Forms.Control c)
    {
        bool invokeRequired = c.InvokeRequired;
        if (invokeRequired)
        {
            c.BeginInvoke(new Action(delegate () { SetControlWidthSafe(v, c); }));
        }
        else
        {
            c.Width = v;
        }
    }
    /// <summary>
    /// ClientSize excludes the border and title bar, so the whole form ends up larger than s.
    /// </summary>
    public static void SetFormClientSizeSafe(System.Drawing.Size s, System.Windows.Forms.Form c)
    {
        bool invokeRequired = c.InvokeRequired;
        if (invokeRequired)
        {
            c.BeginInvoke(new Action(delegate () { SetFormClientSizeSafe(s, c); }));
        }
        else
        {
            c.ClientSize = s;
        }
    }
    /// <summary>
    /// Shows the label if it is hidden, then writes the text. A null color keeps the current
    /// ForeColor.
    /// </summary>
    public static void SetLabelTextAndColorSafe(string v, System.Windows.Forms.Label c, Color? color)
    {
        bool invokeRequired = c.InvokeRequired;
        if (invokeRequired)
        {
            c.BeginInvoke(new Action(delegate () { SetLabelTextAndColorSafe(v, c, color); }));
        }
        else
        {
            // The disposal test runs on the UI thread when the posted delegate executes, because
            // the label may have been disposed after posting. A disposing or disposed label is
            // left untouched.
            if (!c.Disposing && !c.IsDisposed)
            {
                if (!c.Visible)
                    c.Visible = true;
                c.Text = v;
                if (color.HasValue)
                    c.ForeColor = color.Value;
            }
        }
    }
    /// <summary>
    /// Takes TextBoxBase, so it serves TextBox and RichTextBox alike.
    /// </summary>
    public static void ClearTextBoxSafe(System.Windows.Forms.TextBoxBase tb)
    {
        bool invokeRequired = tb.InvokeRequired;
        if (invokeRequired)
        {
            tb.BeginInvoke(new Action(delegate () { ClearTextBoxSafe(tb); }));
        }
        else
        {
            tb.Clear();
        }
    }
    public static void SetButtonTextSafe(string v, System.Windows.Forms.Button c)
    {
        bool invokeRequired = c.InvokeRequired;
        if (invokeRequired)
        {
            c.BeginInvoke(new Action(delegate () { SetButtonTextSafe(v, c); }));
        }
        else
        {
            c.Text = v;
        }
    }
    public static void SetTextBoxTextSafe(string v, System.Windows.Forms.TextBox c)
    {
        bool invokeRequired = c.InvokeRequired;
        if (invokeRequired)
        {
            c.BeginInvoke(new Action(delegate () { SetTextBoxTextSafe(v, c); }));
        }
        else
        {
            c.Text = v;
        }
    }
    public static void SetControlVisibleSafe(bool v, System.Windows.Forms.Control c)
    {
        bool invokeRequired = c.InvokeRequired;
        if (invokeRequired)
        {
            c.BeginInvoke(new Action(delegate () { SetControlVisibleSafe(v, c); }));
        }
        else
        {
            // Same disposal guard as the label method, checked when the posted call actually runs.
            if (!c.Disposing && !c.IsDisposed)
            {
                c.Visible = v;
            }
        }
    }
    public static void SetControlEnabledSafe(bool v, System.Windows.Forms.Control c)
    {
        bool invokeRequired = c.InvokeRequired;
        if (invokeRequired)
        {
            c.BeginInvoke(new Action(delegate () { SetControlEnabledSafe(v, c); }));
        }
        else
        {
            if (!c.Disposing && !c.IsDisposed)
            {
                c.Enabled = v;
            }
        }
    }
    /// <summary>
    /// ToolStripMenuItem is not a Control, so its Owner ToolStrip supplies InvokeRequired and
    /// BeginInvoke. The item needs an owner when this is called, and the disposal test checks that
    /// owner, not the item.
    /// </summary>
    public static void SetMenuItemEnabledSafe(bool v, System.Windows.Forms.ToolStripMenuItem i)
    {
        var owner = i.Owner;
        var invokeRequired = owner.InvokeRequired;
        if (invokeRequired)
        {
            owner.BeginInvoke(new Action(delegate () { SetMenuItemEnabledSafe(v, i); }));
        }
        else
        {
            if (!owner.Disposing && !owner.IsDisposed)
            {
                i.Enabled = v;
            }
        }
    }
    public static void SetNumericValueSafe(System.Windows.Forms.NumericUpDown nud, decimal v)
    {
        bool invokeRequired = nud.InvokeRequired;
        if (invokeRequired)
        {
            nud.BeginInvoke(new Action(delegate () { SetNumericValueSafe(nud, v); }));
        }
        else
        {
            // NumericUpDown.Value outside Minimum..Maximum throws ArgumentOutOfRangeException, and
            // here it is raised on the UI thread.
            nud.Value = v;
        }
    }
    public static void SetControlHeightSafe(System.Windows.Forms.Control c, int v)
    {
        bool invokeRequired = c.InvokeRequired;
        if (invokeRequired)
        {
            c.BeginInvoke(new Action(delegate () { SetControlHeightSafe(c, v); }));
        }
        else
        {
            c.Height = v;
        }
    }
    /// <summary>
    /// Assigns the new image, and any image shown before is not disposed here.
    /// </summary>
    public static void SetPictureImageSafe(System.Drawing.Image bitmap, System.Windows.Forms.PictureBox pictureBox)
    {
        bool invokeRequired = pictureBox.InvokeRequired;
        if (invokeRequired)
        {
            pictureBox.BeginInvoke(new Action(delegate () { SetPictureImageSafe(bitmap, pictureBox); }));
        }
        else
        {
            pictureBox.Image = bitmap;
        }
    }
    public static void ClearListBoxSafe(System.Windows.Forms.ListBox lb)
    {
        bool invokeRequired = lb.InvokeRequired;
        if (invokeRequired)
        {
            lb.BeginInvoke(new Action(delegate () { ClearListBoxSafe(lb); }));
        }
        else
        {
            lb.Items.Clear();
        }
    }
    public static void AddListBoxItemSafe(System.Windows.Forms.ListBox lb, object s)
    {
        bool invokeRequired = lb.InvokeRequired;
        if (invokeRequired)
        {
            lb.BeginInvoke(new Action(delegate () { AddListBoxItemSafe(lb, s); }));
        }
        else
        {
            // Items.Add appends without checking for duplicates, so adding the same object twice
            // lists it twice.
            lb.Items.Add(s);
        }
    }
    public static void SetControlBackColorSafe(System.Drawing.Color bg, System.Windows.Forms.Control c)
    {
        bool invokeRequired = c.InvokeRequired;
        if (invokeRequired)
        {
            c.BeginInvoke(new Action(delegate () { SetControlBackColorSafe(bg, c); }));
        }
        else
        {
            c.BackColor = bg;
        }
    }
    public static void SetControlForeColorSafe(System.Drawing.Color fg, System.Windows.Forms.Control c)
    {
        bool invokeRequired = c.InvokeRequired;
        if (invokeRequired)
        {
            c.BeginInvoke(new Action(delegate () { SetControlForeColorSafe(fg, c); }));
        }
        else
        {
            c.ForeColor = fg;
        }
    }
    public static void SetControlTextSafe(string v, System.Windows.Forms.Control c)
    {
        bool invokeRequired = c.InvokeRequired;
        if (invokeRequired)
        {
            c.BeginInvoke(new Action(delegate () { SetControlTextSafe(v, c); }));
        }
        else
        {
            c.Text = v;
        }
    }
    /// <summary>
    /// Posted, so the form closes after the caller has moved on, and FormClosing handlers can still
    /// cancel it.
    /// </summary>
    public static void CloseFormSafe(System.Windows.Forms.Form f)
    {
        bool invokeRequired = f.InvokeRequired;
        if (invokeRequired)
        {
            f.BeginInvoke(new Action(delegate () { CloseFormSafe(f); }));
        }
        else
        {
            f.Close();
        }
    }
    /// <summary>
    /// Uses Invoke, so the caller waits. Focus reports whether focus was taken, but that result is
    /// discarded.
    /// </summary>
    public static void FocusControlSafe(System.Windows.Forms.Control c)
    {
        bool invokeRequired = c.InvokeRequired;
        if (invokeRequired)
        {
            c.Invoke(new Action(delegate () { FocusControlSafe(c); }));
        }
        else
        {
            c.Focus();
        }
    }
    internal static void SetControlAnchorSafe(System.Windows.Forms.AnchorStyles value, System.Windows.Forms.Control c)
    {
        bool invokeRequired = c.InvokeRequired;
        if (invokeRequired)
        {
            // Invoke makes the caller wait until the new anchor is in place.
            c.Invoke(new Action(delegate () { SetControlAnchorSafe(value, c); }));
        }
        else
        {
            c.Anchor = value;
        }
    }

    /// <summary>
    /// The value-returning form of the pattern. Invoke returns the delegate's result as object,
    /// which is cast back to AnchorStyles, while the re-entered call on the UI thread reads Anchor
    /// directly.
    /// </summary>
    internal static System.Windows.Forms.AnchorStyles GetControlAnchorSafe(System.Windows.Forms.Control c)
    {
        bool invokeRequired = c.InvokeRequired;
        if (invokeRequired)
        {
            return (System.Windows.Forms.AnchorStyles)c.Invoke(new Func<System.Windows.Forms.AnchorStyles>(delegate () { return GetControlAnchorSafe(c); }));
        }
        else
        {
            return c.Anchor;
        }
    }
}
/// <summary>
/// Plain holder pairing a float rectangle with two numbers. Its fields are public and mutable, and
/// nothing here validates them.
/// </summary>
public sealed class RectangleScale
{
    public RectangleF Bounds;
    public float Scale;
    public float Padding;
    /// <summary>
    /// Parameter w is stored as Scale and h as Padding, so the argument order is bounds, scale,
    /// padding. For example, new RectangleScale(r, 2f, 4f) gives Scale 2 and Padding 4.
    /// </summary>
    public RectangleScale(RectangleF v, float w, float h)
    {
        Bounds = v;
        Scale = w;
        Padding = h;
    }
}
