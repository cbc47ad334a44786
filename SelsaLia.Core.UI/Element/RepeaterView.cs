/*
 * A StackLayout that builds one child view per item of ItemsSource from ItemTemplate. Each child
 * gets the item as its BindingContext and a tap gesture that runs ItemClickCommand with that item.
 * Changing any of the three bindable properties calls Populate, which rebuilds every child through
 * DisplayData once both ItemsSource and ItemTemplate are set. Only reassigning a property triggers
 * a rebuild; adding to or removing from the same collection does not.
 */
using System;
using System.Collections;
using System.Windows.Input;

using Xamarin.Forms;

namespace SelsaLia.Core.UI.Element
{
  public class RepeaterView : StackLayout
  {
    #region Properties

    public IEnumerable ItemsSource
    {
      get { return (IEnumerable)GetValue(ItemsSourceProperty); }
      set { SetValue(ItemsSourceProperty, value); }
    }

    public DataTemplate ItemTemplate
    {
      get { return (DataTemplate)GetValue(ItemTemplateProperty); }
      set { SetValue(ItemTemplateProperty, value); }
    }

    public ICommand ItemClickCommand
    {
      get { return (ICommand)GetValue(ItemClickCommandProperty); }
      set { SetValue(ItemClickCommandProperty, value); }
    }
    #endregion // Properties

    #region Methods

    /// <summary>
    /// Populate returns early without clearing when the source or template is null, so existing
    /// children stay. For example, setting ItemsSource before ItemTemplate does nothing on the
    /// first change and builds on the second.
    /// </summary>
    static void Populate(BindableObject bindable)
    {
      var repeaterView = (RepeaterView)bindable;

      if (repeaterView.ItemsSource == null || repeaterView.ItemTemplate == null) return;

      DisplayData(repeaterView);
    }

    static void DisplayData(RepeaterView repeater)
    {
      // Children are cleared before anything is built, so a rebuild always replaces the old
      // children rather than appending to them.
      repeater.Children.Clear();

      if (repeater.ItemsSource == null || repeater.ItemTemplate == null) return;

      foreach (var item in repeater.ItemsSource)
      {
        var content = repeater.ItemTemplate.CreateContent();

        // The template must produce a View or a ViewCell. Anything else throws mid-loop, and the
        // children already added for earlier items remain.
        if (!(content is View || content is ViewCell))
          throw new Exception("Invalid visual object content");

        // A ViewCell is unwrapped to its View, because only a View can be placed in the
        // StackLayout.
        View visualElement = content is View ? content as View : ((ViewCell)content).View;
        visualElement.BindingContext = item;
        // The command is captured when the child is created. This is why changing ItemClickCommand
        // also repopulates. With a null command, a tap runs nothing.
        visualElement.GestureRecognizers.Add(new TapGestureRecognizer
        {
          Command = repeater.ItemClickCommand,
          CommandParameter = item
        });

        repeater.Children.Add(visualElement);
      }
    }
    #endregion // Methods

    #region Fields

    public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(
                                                                                            propertyName: nameof(ItemTemplate),
                                                                                            returnType: typeof(DataTemplate),
                                                                                            declaringType: typeof(RepeaterView),
                                                                                            defaultValue: default(DataTemplate),
                                                                                            defaultBindingMode: BindingMode.OneWay,
                                                                                            propertyChanged: (bindable, value, newValue) => { Populate(bindable); });

    /// <summary>
    /// Unlike the other two properties, ItemsSource binds TwoWay by default.
    /// </summary>
    public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
                                                                                            propertyName: nameof(ItemsSource),
                                                                                            returnType: typeof(IEnumerable),
                                                                                            declaringType: typeof(RepeaterView),
                                                                                            defaultValue: null,
                                                                                            defaultBindingMode: BindingMode.TwoWay,
                                                                                            propertyChanged: (bindable, value, newValue) => { Populate(bindable); });

    public static BindableProperty ItemClickCommandProperty = BindableProperty.Create(
                                                                                        propertyName: nameof(ItemClickCommand),
                                                                                        returnType: typeof(ICommand),
                                                                                        declaringType: typeof(RepeaterView),
                                                                                        defaultValue: default(ICommand),
                                                                                        defaultBindingMode: BindingMode.OneWay,
                                                                                        propertyChanged: (bindable, value, newValue) => { Populate(bindable); });

    #endregion // Fields
  }
}
