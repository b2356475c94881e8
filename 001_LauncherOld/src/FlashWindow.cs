using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace LauncherLib
{
	// Мигание окна на панели задач (user32 FlashWindowEx)
	public static class FlashWindow
	{
		[StructLayout(LayoutKind.Sequential)]
		private struct FLASHWINFO
		{
			public uint cbSize;
			public IntPtr hwnd;
			public uint dwFlags;
			public uint uCount;
			public uint dwTimeout;
		}

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

		// Мигать заголовком и кнопкой на панели задач
		private const uint FLASHW_ALL = 3;
		// Мигать, пока окно не станет активным
		private const uint FLASHW_TIMERNOFG = 12;

		// Мигать, пока пользователь не переключится на окно
		public static bool Flash(Form form)
		{
			return Flash(form, FLASHW_ALL | FLASHW_TIMERNOFG, uint.MaxValue);
		}

		// Мигнуть count раз
		public static bool Flash(Form form, int count)
		{
			return Flash(form, FLASHW_ALL, (uint)count);
		}

		private static bool Flash(Form form, uint flags, uint count)
		{
			FLASHWINFO fi = new FLASHWINFO();
			fi.cbSize = (uint)Marshal.SizeOf(fi);
			fi.hwnd = form.Handle;
			fi.dwFlags = flags;
			fi.uCount = count;
			fi.dwTimeout = 0;
			// The dialog calls this from its timer; where there is no user32 (Mono on Linux) the
			// window just does not flash.
			try { return FlashWindowEx(ref fi); }
			catch (DllNotFoundException) { return false; }
			catch (EntryPointNotFoundException) { return false; }
		}
	}
}
