/*
 * An ImageList that only passes its task manager and controller to the base.
 */
using System.Windows;
using Microsoft.PhotoToolboxFoundation;

namespace PhotoToolbox
{
	class ToolboxImageList : ImageList
	{
		internal ToolboxImageList(DispatchTaskManager dtm, IPhotoToolboxBrowserController co)
			: base(dtm, co)
		{ 
		}
		
	}
}
