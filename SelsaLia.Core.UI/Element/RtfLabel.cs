/*
 * An Editor that carries raw RTF text and keeps the Highlights collection in step with the list
 * bound to HighlightedRanges. When HighlightedRanges is replaced, the handler moves the
 * collection-change subscription from the old list to the new one and copies the new list across.
 * After that, additions and removals in the bound list are replayed into Highlights on the UI
 * thread, and any other kind of change triggers a full copy.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

using Xamarin.Forms;

namespace SelsaLia.Core.UI.Element
{
  public class RtfLabel : Editor
  {
    public class Range
    {
      public Range(int start, int length)
      {
        this.StartIndex = start;
        this.Length = length;
      }

      public int StartIndex { get; set; }
      public int Length { get; set; }
    }

    /// <summary>
    /// RawRtf has no change callback and binds TwoWay by default.
    /// </summary>
    public static readonly BindableProperty RawRtfProperty =
        BindableProperty.Create(nameof(RawRtf), typeof(string), typeof(RtfLabel), null, BindingMode.TwoWay);
    public string RawRtf
    {
      get { return (string)GetValue(RawRtfProperty); }
      set { SetValue(RawRtfProperty, value); }
    }

    /// <summary>
    /// The property is registered with type IList, but the getter casts to IList&lt;Range&gt;. So a
    /// value must be an IList&lt;Range&gt; for HighlightedRanges to read it back.
    /// </summary>
    public static readonly BindableProperty HighlightedRangesProperty =
        BindableProperty.Create(nameof(HighlightedRanges), typeof(IList), typeof(RtfLabel), default, propertyChanged: OnHighlightedRangesChanged);

    public IList<Range> HighlightedRanges
    {
      get { return (IList<Range>)GetValue(HighlightedRangesProperty); }
      set { SetValue(HighlightedRangesProperty, value); }
    }

    static void OnHighlightedRangesChanged(BindableObject bindable, object oldValue, object newValue)
    {
      ((RtfLabel)bindable).OnHighlightedRangesChanged((IList)oldValue, (IList)newValue);
    }

    /// <summary>
    /// The old list is unsubscribed first, so a replaced list no longer feeds Highlights. A null
    /// new value empties Highlights.
    /// </summary>
    private void OnHighlightedRangesChanged(IList oldValue, IList newValue)
    {
      if(oldValue is INotifyCollectionChanged o)
      {
        o.CollectionChanged -= CollectionChanged;
      }

      if(newValue is INotifyCollectionChanged n)
      {
        n.CollectionChanged += CollectionChanged;
      }

      if(newValue != null)
      {
        ResetHighlights();
      }
      else
      {
        Highlights.Clear();
      }
    }

    private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      switch(e.Action)
      {
        case NotifyCollectionChangedAction.Add:
          AddHighlights(e);
          break;
        case NotifyCollectionChangedAction.Remove:
          RemoveHighlights(e);
          break;
        // Replace, Move and Reset actions all fall through to a full copy of the bound list.
        default:
          ResetHighlights();
          break;
      }
    }

    /// <summary>
    /// This runs on the calling thread, unlike the add and remove paths, which marshal through
    /// UiThreadUtil.
    /// </summary>
    private void ResetHighlights()
    {
      if(HighlightedRanges == null)
        return;

      Highlights.Clear();
      foreach(var range in HighlightedRanges)
      {
        Highlights.Add(range);
      }
    }

    private void AddHighlights(NotifyCollectionChangedEventArgs e)
    {
      ApplicationControl.Core.UiThreadUtil.Invoke(() =>
      {
        // A negative NewStartingIndex means no position is given, so items are appended. For
        // example, two items added at index 1 into three highlights land at positions 1 and 2.
        var insertAt = e.NewStartingIndex < 0 ? Highlights.Count : e.NewStartingIndex;
        foreach(Range range in e.NewItems)
        {
          Highlights.Insert(insertAt++, range);
        }
      });
    }

    private void RemoveHighlights(NotifyCollectionChangedEventArgs e)
    {
      ApplicationControl.Core.UiThreadUtil.Invoke(() =>
      {
        // Removes at the start index once per removed item, shifted so the run fits within Count;
        // for example, two items removed at index 3 from five highlights remove positions 3 and 4.
        var removeAt = e.OldStartingIndex + e.OldItems.Count <= Highlights.Count ? e.OldStartingIndex : Highlights.Count - e.OldItems.Count;
        foreach(var item in e.OldItems)
        {
          Highlights.RemoveAt(removeAt);
        }
      });
    }

    /// <summary>
    /// The getter returns the same ObservableCollection instance for the control's lifetime, so
    /// observers see each insertion and removal as it happens.
    /// </summary>
    public IList<Range> Highlights { get; } = new ObservableCollection<Range>();
  }
}
