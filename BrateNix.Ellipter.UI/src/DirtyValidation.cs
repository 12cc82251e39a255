namespace Validation.DirtyValidation
{
	using System.Collections.Generic;
	using System.Windows.Forms;

	/// <summary>
	/// A control whose value is watched for changes.
	/// </summary>
	public abstract class DirtySource
	{
		private object _savedValue;

		public abstract object Value { get; }

		public bool IsDirty
		{
			get { return !Equals(Value, _savedValue); }
		}

		/// <summary>
		/// Takes the current value as the saved one.
		/// </summary>
		public void Refresh()
		{
			_savedValue = Value;
		}
	}

	public class TextBoxSource : DirtySource
	{
		private readonly TextBox _textBox;

		public TextBoxSource(TextBox textBox)
		{
			_textBox = textBox;
		}

		public override object Value
		{
			get { return _textBox.Text; }
		}
	}

	public class NumericUpDownSource : DirtySource
	{
		private readonly NumericUpDown _numericUpDown;

		public NumericUpDownSource(NumericUpDown numericUpDown)
		{
			_numericUpDown = numericUpDown;
		}

		public override object Value
		{
			get { return _numericUpDown.Value; }
		}
	}

	public class ComboBoxSource : DirtySource
	{
		private readonly ComboBox _comboBox;

		public ComboBoxSource(ComboBox comboBox)
		{
			_comboBox = comboBox;
		}

		public override object Value
		{
			get { return _comboBox.SelectedIndex; }
		}
	}

	/// <summary>
	/// Tells whether any watched control changed since it was added or last refreshed.
	/// </summary>
	public class DirtyValidator
	{
		private readonly List<DirtySource> _sources = new List<DirtySource>();

		public void AddSourceControl(DirtySource source)
		{
			source.Refresh();
			_sources.Add(source);
		}

		public void Refresh()
		{
			_sources.ForEach(source => source.Refresh());
		}

		public bool IsDirty
		{
			get { return _sources.Exists(source => source.IsDirty); }
		}
	}
}
