/*
 * View controller that the native runtime binds through its IntPtr constructor; every override
 * passes straight through to NSViewController without changing anything.
 */
using System;
using AppKit;
using Foundation;

namespace SelsaLia.macOS.UI
{
	[Register("ViewController")]
	public class ViewController : NSViewController
	{
		public ViewController(IntPtr handle) : base(handle)
		{
		}

		public override void ViewDidLoad()
		{
			base.ViewDidLoad();
		}

		public override NSObject RepresentedObject
		{
			get
			{
				return base.RepresentedObject;
			}
			set
			{
				base.RepresentedObject = value;
			}
		}

		void ReleaseDesignerOutlets()
		{
		}
	}
}
