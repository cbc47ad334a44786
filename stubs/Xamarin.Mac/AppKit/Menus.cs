// Stand-in for Xamarin.Mac (macOS host): menus, menu items and pop-up buttons. Menus keep their
// items; a menu is never shown (PopUpContextMenu tells the delegate it opened and closed).
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public class NSMenuDelegate : NSObject
    {
        public NSMenuDelegate() { }
        public NSMenuDelegate(IntPtr handle) : base(handle) { }
        public virtual void MenuWillOpen(NSMenu menu) { }
        public virtual void MenuDidClose(NSMenu menu) { }
        public virtual void MenuWillHighlightItem(NSMenu menu, NSMenuItem item) { }
        public virtual void NeedsUpdate(NSMenu menu) { }
    }

    public delegate bool NSMenuItemValidation(NSMenuItem menuItem);

    public class NSMenuItem : NSObject
    {
        string title = "";
        NSAttributedString attributedTitle;

        public NSMenuItem() { }
        public NSMenuItem(string title) { this.title = title ?? ""; }
        public NSMenuItem(string title, EventHandler handler) : this(title) { if (handler != null) Activated += handler; }
        public NSMenuItem(string title, string charCode) : this(title) { KeyEquivalent = charCode ?? ""; }
        public NSMenuItem(string title, string charCode, EventHandler handler) : this(title, handler) { KeyEquivalent = charCode ?? ""; }
        public NSMenuItem(string title, Selector selectorAction, string charCode) : this(title, charCode) { Action = selectorAction; }
        public NSMenuItem(IntPtr handle) : base(handle) { }

        public static NSMenuItem SeparatorItem => new NSMenuItem { IsSeparatorItem = true };

        public string Title { get => attributedTitle?.Value ?? title; set { title = value ?? ""; attributedTitle = null; } }
        public NSAttributedString AttributedTitle { get => attributedTitle; set { attributedTitle = value; if (value != null) title = value.Value; } }
        public bool IsSeparatorItem { get; private set; }
        public bool Enabled { get; set; } = true;
        public bool Hidden { get; set; }
        public NSImage Image { get; set; }
        public NSCellStateValue State { get; set; }
        public nint Tag { get; set; }
        public nint IndentationLevel { get; set; }
        public string KeyEquivalent { get; set; } = "";
        public NSEventModifierMask KeyEquivalentModifierMask { get; set; }
        public string ToolTip { get; set; }
        public NSObject RepresentedObject { get; set; }
        public NSView View { get; set; }
        public NSMenu Submenu { get; set; }
        public bool HasSubmenu => Submenu != null;
        public NSMenu Menu { get; internal set; }
        public Selector Action { get; set; }
        public NSObject Target { get; set; }
        public bool Highlighted { get; internal set; }

        public NSMenuItemValidation ValidateMenuItem { get; set; }
        public event EventHandler Activated;

        /// <summary>Chooses the item: raises Activated when it is enabled (and validated).</summary>
        public void Activate()
        {
            if (!Enabled || IsSeparatorItem) return;
            if (ValidateMenuItem != null && !ValidateMenuItem(this)) return;
            Activated?.Invoke(this, EventArgs.Empty);
        }
    }

    public class NSMenu : NSObject
    {
        readonly List<NSMenuItem> items = new List<NSMenuItem>();

        public NSMenu() : this("") { }
        public NSMenu(string aTitle) { Title = aTitle ?? ""; }
        public NSMenu(IntPtr handle) : base(handle) { }

        public string Title { get; set; } = "";
        public NSFont Font { get; set; }
        public bool AutoEnablesItems { get; set; } = true;
        public NSMenuDelegate Delegate { get; set; }
        public NSObject WeakDelegate { get => Delegate; set => Delegate = value as NSMenuDelegate; }
        public nfloat MinimumWidth { get; set; }
        public NSMenuItem HighlightedItem { get; private set; }
        public NSMenu Supermenu { get; internal set; }

        public NSMenuItem[] Items
        {
            get => items.ToArray();
            set { RemoveAllItems(); if (value != null) foreach (var i in value) AddItem(i); }
        }
        public nint Count => items.Count;

        public void AddItem(NSMenuItem newItem) => InsertItem(newItem, items.Count);
        public NSMenuItem AddItem(string title, Selector action, string charCode)
        {
            var i = new NSMenuItem(title, action, charCode);
            AddItem(i);
            return i;
        }
        public void InsertItem(NSMenuItem newItem, nint index)
        {
            if (newItem == null) return;
            // An item already in another menu is moved here in this stub, unlike AppKit, which
            // throws when the item still belongs to another menu.
            newItem.Menu?.RemoveItem(newItem);
            items.Insert((int)Math.Clamp((long)index, 0, items.Count), newItem);
            newItem.Menu = this;
            if (newItem.Submenu != null) newItem.Submenu.Supermenu = this;
        }
        public void RemoveItem(NSMenuItem item) { if (items.Remove(item)) item.Menu = null; }
        public void RemoveItemAt(nint index) => RemoveItem(items[(int)index]);
        public void RemoveAllItems() { foreach (var i in items.ToArray()) RemoveItem(i); }
        public NSMenuItem ItemAt(nint index) => index >= 0 && index < items.Count ? items[(int)index] : null;
        public nint IndexOf(NSMenuItem item) => items.IndexOf(item);
        public NSMenuItem ItemWithTitle(string title) => items.FirstOrDefault(i => i.Title == title);
        public NSMenuItem ItemWithTag(nint tag) => items.FirstOrDefault(i => i.Tag == tag);

        internal void Highlight(NSMenuItem item)
        {
            HighlightedItem = item;
            Delegate?.MenuWillHighlightItem(this, item);
        }

        internal void Open() => Delegate?.MenuWillOpen(this);
        internal void Close() => Delegate?.MenuDidClose(this);
        public void CancelTracking() => Close();

        /// <summary>No menu is shown: the delegate is told it opened and closed, and nothing is chosen.</summary>
        public static void PopUpContextMenu(NSMenu menu, NSEvent theEvent, NSView view)
        {
            menu?.Open();
            menu?.Close();
        }
        public static void PopUpContextMenu(NSMenu menu, NSEvent theEvent, NSView view, NSFont font) => PopUpContextMenu(menu, theEvent, view);
        /// <summary>
        /// Always false in this stub, since no menu is shown and nothing is chosen; AppKit returns
        /// true when the user picks an item.
        /// </summary>
        public bool PopUpMenu(NSMenuItem item, CGPoint location, NSView view)
        {
            Open();
            Close();
            return false;
        }
    }

    public class NSPopUpButtonCell : NSButtonCell
    {
        public NSPopUpButtonCell() { }
        public NSPopUpButtonCell(string stringCell, bool pullDown) : base(stringCell) { PullsDown = pullDown; }
        public NSPopUpButtonCell(IntPtr handle) : base(handle) { }

        public bool PullsDown { get; set; }
        public NSPopUpArrowPosition ArrowPosition { get; set; } = NSPopUpArrowPosition.Center;
        public NSRectEdge PreferredEdge { get; set; }
        /// <summary>The item the cell shows (the selected item, unless set).</summary>
        public NSMenuItem MenuItem { get; set; }
        public bool UsesItemFromMenu { get; set; } = true;
        public bool AltersStateOfSelectedItem { get; set; } = true;
    }

    /// <summary>A pop-up button: a menu and the index of its selected item.</summary>
    public class NSPopUpButton : NSButton
    {
        NSMenu menu = new NSMenu();
        nint selected = -1;

        public NSPopUpButton() { }
        public NSPopUpButton(CGRect buttonFrame, bool pullsDown) : base(buttonFrame) { PullsDown = pullsDown; }
        public NSPopUpButton(IntPtr handle) : base(handle) { }
        public NSPopUpButton(NSCoder coder) : base(coder) { }

        protected override NSCell CreateDefaultCell() => new NSPopUpButtonCell();
        public new NSPopUpButtonCell Cell { get => BaseCell as NSPopUpButtonCell; set => BaseCell = value; }

        public bool PullsDown { get; set; }
        public bool AutoenablesItems { get; set; } = true;
        public NSRectEdge PreferredEdge { get; set; }

        public override NSMenu Menu
        {
            get => menu;
            set { menu = value; if (selected >= ItemCount) selected = ItemCount > 0 ? 0 : -1; }
        }

        public NSMenuItem[] Items() => menu?.Items ?? new NSMenuItem[0];
        public nint ItemCount => menu?.Count ?? 0;
        public string[] ItemTitles => Items().Select(i => i.Title).ToArray();
        public NSMenuItem LastItem => Items().LastOrDefault();
        public NSMenuItem ItemAtIndex(nint index) => menu?.ItemAt(index);
        public NSMenuItem ItemWithTitle(string title) => menu?.ItemWithTitle(title);
        public string ItemTitle(nint index) => ItemAtIndex(index)?.Title;
        public nint IndexOfItem(NSMenuItem item) => menu?.IndexOf(item) ?? -1;
        public nint IndexOfItem(string title) => Items().ToList().FindIndex(i => i.Title == title);

        public nint IndexOfSelectedItem => selected < ItemCount ? selected : -1;
        public NSMenuItem SelectedItem => IndexOfSelectedItem >= 0 ? ItemAtIndex(IndexOfSelectedItem) : null;
        public string TitleOfSelectedItem => SelectedItem?.Title;
        public override string Title { get => SelectedItem?.Title ?? ""; set => SelectItem(value); }

        public void AddItem(string title)
        {
            menu ??= new NSMenu();
            menu.AddItem(new NSMenuItem(title));
            if (selected < 0) selected = 0;
        }
        public void AddItems(string[] itemTitles) { foreach (var t in itemTitles) AddItem(t); }
        public void InsertItem(string title, nint index) { menu.InsertItem(new NSMenuItem(title), index); if (selected < 0) selected = 0; }
        public void RemoveItem(string title) { var i = menu.ItemWithTitle(title); if (i != null) menu.RemoveItem(i); if (selected >= ItemCount) selected = ItemCount - 1; }
        public void RemoveItem(nint index) { menu.RemoveItemAt(index); if (selected >= ItemCount) selected = ItemCount - 1; }
        public void RemoveAllItems() { menu?.RemoveAllItems(); selected = -1; }

        public virtual void SelectItem(nint index)
        {
            selected = index >= 0 && index < ItemCount ? index : -1;
            if (Cell != null) Cell.MenuItem = SelectedItem;
        }
        public void SelectItem(NSMenuItem item) => SelectItem(IndexOfItem(item));
        public void SelectItem(string title) => SelectItem(IndexOfItem(title));
        public bool SelectItemWithTag(nint tag) { var i = menu?.ItemWithTag(tag); SelectItem(i); return i != null; }

        /// <summary>The user chose the item at index: it is selected, its action runs, and Activated is raised.</summary>
        public void ChooseItem(nint index)
        {
            SelectItem(index);
            SelectedItem?.Activate();
            SendAction(Action, Target);
        }

        /// <summary>
        /// A click only tells the delegate the menu opened and closed, so the selection never
        /// changes this way; use ChooseItem to simulate a choice.
        /// </summary>
        internal override void OnClicked()
        {
            menu?.Open();
            menu?.Close();
        }

        public void SynchronizeTitleAndSelectedItem() { }
    }
}
