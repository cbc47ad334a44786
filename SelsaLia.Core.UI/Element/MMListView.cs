/*
 * A ListView subclass that adds bindable switches for dragging, dropping, dropping onto an item
 * and turning off scrolling, plus a bindable drop command. The constructor builds the ItemDropped
 * delegate. Each call to that delegate first raises ItemDropRaised and then runs DropCommand, but
 * only if the command accepts the data. CanDrop answers, before a drop, whether a drop would be
 * taken. DropItemData carries two integers, Source and Destination, and an ActionType string. The
 * bindable properties are declared near the bottom and back the CLR properties above them.
 */
using System;
using System.Windows.Input;

using Xamarin.Forms;

using WelreVan.Common;

namespace SelsaLia.Core.UI.Element
{
  public class MMListView : ListView
  {

    #region Properties

    public bool IsDropEnabled
    {
      get
      {
        return (bool)GetValue(IsDropEnabledProperty);
      }
      set
      {
        SetValue(IsDropEnabledProperty, value);
        OnPropertyChanged(nameof(IsDropEnabled));
      }
    }


    public bool IsDragEnabled
    {
      get
      {
        return (bool)GetValue(IsDragEnabledProperty);

      }
      set
      {
        SetValue(IsDragEnabledProperty, value);
        OnPropertyChanged(nameof(IsDragEnabled));
      }
    }

    public bool DropOnItem
    {
      get
      {
        return (bool)GetValue(DropOnItemProperty);
      }
      set
      {
        SetValue(DropOnItemProperty, value);
        OnPropertyChanged(nameof(DropOnItem));
      }
    }

    /// <summary>
    /// The backing property is registered under the name "NoScroll", not this property's name. So
    /// PropertyChanged raised by SetValue reports "NoScroll", while the explicit call below reports
    /// "HasNoScroll".
    /// </summary>
    public bool HasNoScroll
    {
      get
      {
        return (bool)GetValue(MMListView.NoScrollProperty);
      }
      set
      {
        SetValue(NoScrollProperty, value);
        OnPropertyChanged(nameof(HasNoScroll));
      }
    }

    public ICommand DropCommand
    {
      get
      {
        var command = (ICommand)GetValue(MMListView.DropCommandProperty);

        return command;
      }
      set
      {
        SetValue(DropCommandProperty, value);
        OnPropertyChanged(nameof(DropCommand));
      }
    }

    #endregion // Properties

    #region Events

    public event EventHandler<EventArgs<DropItemData>> ItemDropRaised;

    #endregion // Events

    #region Methods

    #region Constructor

    public MMListView()
    {
      // Event subscribers always run before the command, and both receive the same data object. A
      // null DropCommand is skipped, and a command whose CanExecute returns false is not executed.
      ItemDropped = (s, data) =>
          {
            ItemDropRaised?.Invoke(s, new EventArgs<DropItemData>(data));

            if (DropCommand?.CanExecute(data) ?? false)
            {
              DropCommand?.Execute(data);
            }
          };
    }

    #endregion // Constructor


    public bool CanDrop(DropItemData data)
    {
      // Because ?? binds more loosely than ||, this reads as DropCommand?.CanExecute(data) ??
      // (false || ItemDropRaised != null). With a command set, its CanExecute alone decides, so a
      // false from it returns false even when ItemDropRaised has handlers. With no command, the
      // result is whether any handler is subscribed.
      return DropCommand?.CanExecute(data) ?? false || ItemDropRaised != null;
    }

    #endregion // Methods

    #region Inner types

    public class DropItemData
    {
      #region Properties

      public int Source { get; set; }

      public int Destination { get; set; }

      public string ActionType { get; set; }

      #endregion // Properties
    }

    #endregion // Inner types

    /// <summary>
    /// Drag and drop are on by default, while DropOnItem and NoScroll default to off. All five
    /// properties bind OneWay unless a binding says otherwise.
    /// </summary>
    public static readonly BindableProperty IsDropEnabledProperty = BindableProperty.Create(
                                                                                                nameof(IsDropEnabled),
                                                                                                typeof(bool),
                                                                                                typeof(MMListView),
                                                                                                defaultValue: true,
                                                                                                defaultBindingMode: BindingMode.OneWay);

    public static readonly BindableProperty IsDragEnabledProperty = BindableProperty.Create(
                                                                                                nameof(IsDragEnabled),
                                                                                                typeof(bool),
                                                                                                typeof(MMListView),
                                                                                                defaultValue: true,
                                                                                                defaultBindingMode: BindingMode.OneWay);

    public static readonly BindableProperty DropOnItemProperty = BindableProperty.Create(
                                                                                                nameof(DropOnItem),
                                                                                                typeof(bool),
                                                                                                typeof(MMListView),
                                                                                                defaultValue: false,
                                                                                                defaultBindingMode: BindingMode.OneWay);

    public static readonly BindableProperty NoScrollProperty = BindableProperty.Create("NoScroll", typeof(bool), typeof(MMListView), defaultValue: false, defaultBindingMode: BindingMode.OneWay);

    public static readonly BindableProperty DropCommandProperty = BindableProperty.Create(nameof(DropCommand), typeof(ICommand), typeof(MMListView), defaultValue: default(ICommand), defaultBindingMode: BindingMode.OneWay);

    /// <summary>
    /// The setter is private and only the constructor assigns it, so callers can invoke the drop
    /// handling but cannot replace it.
    /// </summary>
    public Action<object, DropItemData> ItemDropped { get; private set; }
  }
}
