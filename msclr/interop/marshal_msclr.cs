/*
 * Provides disposable helpers for passing managed data to native code. A pointer handle passes its
 * pointer to Module1.delete. A string marshaller copies a string into unmanaged UTF-16 memory and
 * frees it again. A context disposes each IDisposable held in its clean-up list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace msclr.interop {

	internal class context_node_base
	{
		public static bool _Needs_Context = true;
	}

	internal class UnmanagedPointerHandle : context_node_base, IDisposable
	{
		private unsafe sbyte* _ptr;

		private unsafe void ReleasePointer()
		{
			Module1.delete((void*)_ptr);
		}

		~UnmanagedPointerHandle()
		{
			Dispose(false);
		}

		protected virtual unsafe void Dispose(bool disposing)
		{
			if (disposing)
			{
				Module1.delete((void*)_ptr);
			}
			else
			{
				ReleasePointer();
			}
			// Clearing the field on both paths means a second Dispose passes null, not the old
			// address, to delete.
			_ptr = null;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

	internal class UnicodeStringMarshaller : context_node_base, IDisposable
	{
		private IntPtr _ip;

		public unsafe UnicodeStringMarshaller(char** _to_object, string _from_object)
		{
			// A null string yields IntPtr.Zero, so the caller receives a null pointer and
			// FreeString frees nothing.
			IntPtr ip = Marshal.StringToHGlobalUni(_from_object);
			_ip = ip;
			*_to_object = (char*)_ip.ToPointer();
		}

		private void FreeString()
		{
			// Zeroing the field after freeing stops a repeated Dispose, or the finalizer, from
			// freeing the same block twice.
			if (_ip != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(_ip);
				_ip = IntPtr.Zero;
			}
		}

		~UnicodeStringMarshaller()
		{
			Dispose(false);
		}

		protected virtual void Dispose(bool disposing)
		{
			FreeString();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

	internal class marshal_context : IDisposable
	{
		internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

		private void CleanUp()
		{
			// Items are disposed in insertion order. Entries that are not IDisposable are skipped,
			// and the list itself is left intact.
			foreach (object item in _clean_up_list)
			{
				IDisposable disposable = item as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				CleanUp();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public class ContextToken
		{
		}
	}
}
