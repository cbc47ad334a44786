/*
 * Holds a text with its pronunciations joined into one comma-separated string, plus a selection
 * flag that raises OnSelected when it is set to true.
 */
using System;
using System.ComponentModel;
namespace SelsaLia.Core.UI.Models
{
	public class SpellingGlyph : INotifyPropertyChanged
	{
		private bool _selected;

		public event PropertyChangedEventHandler PropertyChanged;
		public event EventHandler OnSelected;

		public string Text { get; private set; }
		public string Pronunciations { get; private set; }
		public bool Selected {
			get => _selected;
			// Only setting true raises OnSelected, with a null sender; PropertyChanged is not
			// raised here.
			internal set {
				_selected = value;
				if (_selected) {
					OnSelected?.Invoke(null, EventArgs.Empty);
				}
			}
		}

		public SpellingGlyph(string text, params string[] pronuniciations)
		{
			Text = text;
			// For example, "ay" and "ah" give "ay, ah", and no pronunciations give an empty
			// string.
			Pronunciations = string.Join(", ", pronuniciations);
		}

		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
