/*
 * Wraps mpr.dll network enumeration and DriveInfo drive typing, returning results as RT codes or
 * NetResParam objects. EnumNetwork opens an enumeration handle on a parent resource or the top
 * level. It reads batches into one unmanaged buffer until no items remain and copies each record
 * into a NetResParam. GetDrvType casts DriveType straight to an RT value, so RT's drive codes must
 * share DriveType's numbers.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using FileSys32Def;

namespace FileSys32
{
  ///.........................................................................
  /// <summary>
  /// NETRESOURCE: network resource as mpr.dll passes it
  /// </summary>
  ///.........................................................................
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
  internal class NETRESOURCE
  {
    /// <summary>
    /// Sequential layout means field order must match the native NETRESOURCE; reordering these
    /// breaks marshalling.
    /// </summary>
    public int dwScope;
    public int dwType;
    public int dwDisplayType;
    public int dwUsage;
    public string lpLocalName;
    public string lpRemoteName;
    public string lpComment;
    public string lpProvider;
  }

  ///.........................................................................
  /// <summary>
  /// Network32: drive types and network enumeration
  /// </summary>
  ///.........................................................................
  public class Network32
  {
    private const int RESOURCE_GLOBALNET = 2;
    private const int RESOURCETYPE_ANY = 0;
    private const int ERROR_NO_MORE_ITEMS = 259;
    /// <summary>
    /// Each WNetEnumResource call fills at most this many bytes, and the records and their strings
    /// share that space.
    /// </summary>
    private const int BUFFER_SIZE = 16384;

    [DllImport("mpr.dll", CharSet = CharSet.Auto)]
    private static extern int WNetOpenEnum(int dwScope, int dwType, int dwUsage, NETRESOURCE lpNetResource, out IntPtr lphEnum);

    [DllImport("mpr.dll", CharSet = CharSet.Auto)]
    private static extern int WNetEnumResource(IntPtr hEnum, ref int lpcCount, IntPtr lpBuffer, ref int lpBufferSize);

    [DllImport("mpr.dll", CharSet = CharSet.Auto)]
    private static extern int WNetCloseEnum(IntPtr hEnum);

    ///................
    /// <summary>
    /// Drive type of root as RT value (RTRemovable ... RTRam); RTIgnore for unknown,
    /// no root directory, and all but fixed drives when fixedOnly
    /// </summary>
    ///................
    public static int GetDrvType(string root, bool fixedOnly)
    {
      // DriveType values below RTRemovable, such as unknown or no-root-directory, fall into the
      // ignore branch below.
      int type = (int) new DriveInfo(root).DriveType;

      if (type < (int) RT.RTRemovable || (fixedOnly && type != (int) RT.RTFixed))
      {
        return (int) RT.RTIgnore;
      }
      return type;
    }

    ///................
    /// <summary>
    /// Children of parent (null: top level) as NetResParam list
    /// </summary>
    ///................
    public static ArrayList EnumNetwork(NetResParam parent)
    {
      IntPtr handle;
      // A null parent enumerates from the top of the network; otherwise the parent's own
      // NETRESOURCE selects whose children are listed.
      int err = WNetOpenEnum(RESOURCE_GLOBALNET, RESOURCETYPE_ANY, 0, parent == null ? null : parent.Resource, out handle);

      if (err != 0)
      {
        throw new IOException(new Win32Exception(err).Message);
      }

      ArrayList list = new ArrayList();
      IntPtr buffer = Marshal.AllocHGlobal(BUFFER_SIZE);
      try
      {
        while (true)
        {
          // A count of -1 asks for as many entries as fit, and size is reset on each pass because
          // the call may overwrite it.
          int count = -1;
          int size = BUFFER_SIZE;
          err = WNetEnumResource(handle, ref count, buffer, ref size);

          // ERROR_NO_MORE_ITEMS is the normal end of enumeration; the finally block still runs
          // after this return.
          if (err == ERROR_NO_MORE_ITEMS)
          {
            return list;
          }
          if (err != 0)
          {
            throw new IOException(new Win32Exception(err).Message);
          }
          for (int i = 0; i < count; i++)
          {
            NETRESOURCE res = new NETRESOURCE();
            // Records lie back to back at the buffer start, so entry i sits at i times
            // SizeOf(NETRESOURCE); on 64-bit that is 4 ints plus 4 pointers, 48 bytes, putting
            // entry 2 at offset 96.
            Marshal.PtrToStructure(new IntPtr(buffer.ToInt64() + i * Marshal.SizeOf(typeof(NETRESOURCE))), res);
            list.Add(new NetResParam(res));
          }
        }
      }
      finally
      {
        // Runs on both normal return and exception, so the buffer and the enumeration handle are
        // released either way.
        Marshal.FreeHGlobal(buffer);
        WNetCloseEnum(handle);
      }
    }
  }
}
