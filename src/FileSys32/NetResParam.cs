using System.IO;
using FileSys32Def;

namespace FileSys32
{
  ///.........................................................................
  /// <summary>
  /// NetResParam: one network resource (NETRESOURCE) of Network32.EnumNetwork
  /// </summary>
  ///.........................................................................
  public class NetResParam
  {
    private const int RESOURCETYPE_DISK = 1;

    private const int RESOURCEDISPLAYTYPE_DOMAIN = 1;
    private const int RESOURCEDISPLAYTYPE_SERVER = 2;
    private const int RESOURCEDISPLAYTYPE_SHARE = 3;
    private const int RESOURCEDISPLAYTYPE_NETWORK = 6;
    private const int RESOURCEDISPLAYTYPE_ROOT = 7;

    internal readonly NETRESOURCE Resource;

    internal NetResParam(NETRESOURCE resource)
    {
      Resource = resource;
    }

    ///................
    /// <summary>
    /// Remote name: \\SERVER, \\SERVER\share ...
    /// </summary>
    ///................
    public string GetRemoteName()
    {
      return Resource.lpRemoteName;
    }

    ///................
    /// <summary>
    /// Last part of the remote name: SERVER, share ...
    /// </summary>
    ///................
    public string GetDisplayName()
    {
      return Path.GetFileName(Resource.lpRemoteName);
    }

    ///................
    /// <summary>
    /// Resource type as RT value; RTAux for all that is no disk
    /// </summary>
    ///................
    public int GetResType()
    {
      switch (Resource.dwDisplayType)
      {
        case RESOURCEDISPLAYTYPE_NETWORK:
          return (int) RT.RTNetwork;
        case RESOURCEDISPLAYTYPE_DOMAIN:
          return (int) RT.RTDomain;
        case RESOURCEDISPLAYTYPE_SERVER:
          return (int) RT.RTServer;
        case RESOURCEDISPLAYTYPE_ROOT:
          return (int) RT.RTRoot;
        case RESOURCEDISPLAYTYPE_SHARE:
          if (Resource.dwType == RESOURCETYPE_DISK)
          {
            return (int) RT.RTRemote;
          }
          break;
      }
      return (int) RT.RTAux;
    }
  }
}
