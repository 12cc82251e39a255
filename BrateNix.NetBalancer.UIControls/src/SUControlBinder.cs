/*
 * Wraps standard WinForms controls in ControlBinding subclasses. Each subclass casts the stored
 * control back to its concrete type. It can record a snapshot of that control's current value in
 * CaptureValue, compare the snapshot with the live value in IsChanged, and attach the base class's
 * ValueChanged handler to the control's own change event in SubscribeChanged. CaptureValue must
 * run before IsChanged, or the comparison uses an unset snapshot.
 */
using System;
using System.Windows.Forms;

internal class TextBoxBinding : ControlBinding
{
    /// <summary>
    /// TextBox and MaskedTextBox both derive from TextBoxBase, so one binding and one cast serve
    /// both constructors.
    /// </summary>
    public TextBoxBinding(TextBox control) : base(control)
    {
    }

    public TextBoxBinding(MaskedTextBox control) : base(control)
    {
    }


    public override bool IsChanged()
    {
        return this.textValue == ((TextBoxBase)this.control).Text;
    }

    /// <summary>
    /// Each call adds another handler, so calling this twice makes ValueChanged run twice per edit.
    /// </summary>
    public override void SubscribeChanged()
    {
        ((TextBoxBase)this.control).TextChanged += this.ValueChanged;
    }

    public override void CaptureValue()
    {
        this.textValue = ((TextBoxBase)this.control).Text;
    }
}

internal class CheckBoxBinding : ControlBinding
{
    public CheckBoxBinding(CheckBox control) : base(control)
    {
    }


    public override bool IsChanged()
    {
        return this.checkedValue == ((CheckBox)this.control).Checked;
    }

    public override void SubscribeChanged()
    {
        ((CheckBox)this.control).CheckedChanged += this.ValueChanged;
    }

    public override void CaptureValue()
    {
        this.checkedValue = ((CheckBox)this.control).Checked;
    }
}

internal class RadioButtonBinding : ControlBinding
{
    public RadioButtonBinding(RadioButton control) : base(control)
    {
    }


    public override bool IsChanged()
    {
        return this.radioCheckedValue == ((RadioButton)this.control).Checked;
    }

    public override void SubscribeChanged()
    {
        ((RadioButton)this.control).CheckedChanged += this.ValueChanged;
    }

    public override void CaptureValue()
    {
        this.radioCheckedValue = ((RadioButton)this.control).Checked;
    }
}

internal class ListBoxBinding : ControlBinding
{
    public ListBoxBinding(ListBox control) : base(control)
    {
    }

    public override bool IsChanged()
    {
        // SelectedItem is typed object, so == here compares references, not item contents.
        return this.listSelectedItem == ((ListBox)this.control).SelectedItem;
    }

    public override void SubscribeChanged()
    {
        ((ListBox)this.control).SelectedValueChanged += this.ValueChanged;
    }

    public override void CaptureValue()
    {
        this.listSelectedItem = ((ListBox)this.control).SelectedItem;
    }
}

internal class ComboBoxBinding : ControlBinding
{
    public ComboBoxBinding(ComboBox control) : base(control)
    {
    }

    public override bool IsChanged()
    {
        // Index, item and text are checked in turn, and a difference in the first or second
        // already returns false without reading the text.
        if (this.si == ((ComboBox)this.control).SelectedIndex)
        {
            if (this.sv == ((ComboBox)this.control).SelectedItem)
            {
                return this.st == this.control.Text;
            }
        }
        return false;
    }

    public override void SubscribeChanged()
    {
        // One delegate is attached to three events, so a single user selection can raise
        // ValueChanged more than once.
        EventHandler h = this.ValueChanged;
        ((ComboBox)this.control).SelectedIndexChanged += h;
        ((ComboBox)this.control).SelectedValueChanged += h;
        this.control.TextChanged += h;
    }

    public override void CaptureValue()
    {
        // Text is captured as well as the selection because an editable ComboBox can hold typed
        // text that matches no item.
        this.st = this.control.Text;
        this.si = ((ComboBox)this.control).SelectedIndex;
        this.sv = ((ComboBox)this.control).SelectedItem;
    }
}

internal class NumericUpDownBinding : ControlBinding
{
    public NumericUpDownBinding(NumericUpDown control) : base(control)
    {
    }

    public override bool IsChanged()
    {
        // NumericUpDown.Value is a decimal, so the comparison is exact; for example, 1.0 and 1.00
        // compare equal.
        return this.n == ((NumericUpDown)this.control).Value;
    }

    public override void SubscribeChanged()
    {
        ((NumericUpDown)this.control).ValueChanged += this.ValueChanged;
    }

    public override void CaptureValue()
    {
        this.n = ((NumericUpDown)this.control).Value;
    }
}

internal class TrackBarBinding : ControlBinding
{
    public TrackBarBinding(TrackBar control) : base(control)
    {
    }

    public override bool IsChanged()
    {
        // TrackBar.Value is an int within the control's Minimum to Maximum range.
        return this.l == ((TrackBar)this.control).Value;
    }

    public override void SubscribeChanged()
    {
        ((TrackBar)this.control).ValueChanged += this.ValueChanged;
    }

    public override void CaptureValue()
    {
        this.l = ((TrackBar)this.control).Value;
    }
}

public class LinkLabelBinding : ControlBinding
{
    public LinkLabelBinding(LinkLabel control) : base(control)
    {
    }

    /// <summary>
    /// Only LinkColor is recorded, so other LinkLabel properties play no part in the comparison.
    /// </summary>
    public override void CaptureValue()
    {
        this.lc = ((LinkLabel)this.control).LinkColor;
    }

    public override bool IsChanged()
    {
        return this.lc == ((LinkLabel)this.control).LinkColor;
    }

    /// <summary>
    /// The handler runs on clicks of a link in the label; setting LinkColor from code does not
    /// trigger it.
    /// </summary>
    public override void SubscribeChanged()
    {
        ((LinkLabel)this.control).LinkClicked += this.ValueChanged;
    }
}
