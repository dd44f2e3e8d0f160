using System;
using System.Collections.Generic;
using System.Drawing;
using ImageGear.Core;

namespace ImageGear.ART
{
	/// <summary>
	/// Settings shared by all annotation pages.
	/// </summary>
	public static class ImGearART
	{
		static readonly object s_lock = new object();
		static bool s_initialized;

		/// <summary>
		/// When true, fonts keep their point size whatever the zoom.
		/// </summary>
		public static bool DisablePPM { get; set; }

		/// <summary>
		/// Sets up the shared state once: the registry of custom drawing controllers.
		/// </summary>
		internal static void m_init()
		{
			if (s_initialized)
				return;
			lock (s_lock)
			{
				if (!s_initialized)
				{
					ImGearARTCustomDrawingController.s_controllers = new Dictionary<string, ImGearARTCustomDrawingController>();
					s_initialized = true;
				}
			}
		}
	}

	/// <summary>
	/// Draws the custom marks of one user type.
	/// </summary>
	public abstract class ImGearARTCustomDrawingController
	{
		internal static Dictionary<string, ImGearARTCustomDrawingController> s_controllers;

		/// <summary>
		/// Registers the controller that draws marks of the user type; null removes it.
		/// </summary>
		public static void RegisterCustomController(string userType, ImGearARTCustomDrawingController controller)
		{
			ImGearART.m_init();
			lock (s_controllers)
			{
				if (controller == null)
					s_controllers.Remove(userType);
				else
					s_controllers[userType] = controller;
			}
		}

		internal static ImGearARTCustomDrawingController GetCustomController(string userType)
		{
			ImGearART.m_init();
			ImGearARTCustomDrawingController controller;
			lock (s_controllers)
				return userType != null && s_controllers.TryGetValue(userType, out controller) ? controller : null;
		}

		/// <summary>
		/// Draws the mark on the graphics; the bounds are given in device coordinates.
		/// </summary>
		public abstract void Draw(ImGearARTCustomMark mark, Rectangle deviceBounds, Graphics graphics, bool selected);
	}

	/// <summary>
	/// Reports a mark the reader could not rebuild, with its stored text.
	/// </summary>
	public class ImGearARTDroppedMarkEventArgs : EventArgs
	{
		public ImGearARTDroppedMarkEventArgs(ImGearARTPage page, ImGearARTGroup group, string markData)
		{
			Page = page;
			Group = group;
			MarkData = markData;
		}

		public ImGearARTPage Page { get; private set; }
		public ImGearARTGroup Group { get; private set; }
		public string MarkData { get; private set; }
	}

	/// <summary>
	/// Reports an attribute the reader did not take.
	/// </summary>
	public class ImGearARTDroppedAttributeEventArgs : EventArgs
	{
	}

#pragma warning disable 618
	/// <summary>
	/// Statistics of a point mark; it has only its bounds.
	/// </summary>
	public class ImGearARTPointMarkStat : ImGearARTMarkStat
	{
		internal ImGearARTPointMarkStat(ImGearARTMark mark) : base(mark)
		{
		}
	}
#pragma warning restore 618
}
