using System;

namespace FileSys32Def
{
  ///.........................................................................
  /// <summary>
  /// RT: Tree Node Type
  /// </summary>
  ///.........................................................................
  internal enum RT
  {
    ///................
    /// <summary>
    /// 0: Open
    /// </summary>
    ///................
    RTOpen = (0),

    ///................
    /// <summary>
    /// 1: Folder
    /// </summary>
    ///................
    RTFolder = (RT.RTOpen + 1),

    ///................
    /// <summary>
    /// 2: Removable
    /// </summary>
    ///................
    RTRemovable = (RT.RTFolder + 1),

    ///................
    /// <summary>
    /// 3: Fixed
    /// </summary>
    ///................
    RTFixed = (RT.RTRemovable + 1),

    ///................
    /// <summary>
    /// 4: Remote
    /// </summary>
    ///................
    RTRemote = (RT.RTFixed + 1),

    ///................
    /// <summary>
    /// 5: Cd
    /// </summary>
    ///................
    RTCd = (RT.RTRemote + 1),

    ///................
    /// <summary>
    /// 6: Ram
    /// </summary>
    ///................
    RTRam = (RT.RTCd + 1),

    ///................
    /// <summary>
    /// 7: NetwPlaces
    /// </summary>
    ///................
    RTNetwPlaces = (RT.RTRam + 1),

    ///................
    /// <summary>
    /// 8: Domain
    /// </summary>
    ///................
    RTDomain = (RT.RTNetwPlaces + 1),

    ///................
    /// <summary>
    /// 9: Server
    /// </summary>
    ///................
    RTServer = (RT.RTDomain + 1),

    ///................
    /// <summary>
    /// 10: Network
    /// </summary>
    ///................
    RTNetwork = (RT.RTServer + 1),

    ///................
    /// <summary>
    /// 11: Root
    /// </summary>
    ///................
    RTRoot = (RT.RTNetwork + 1),

    ///................
    /// <summary>
    /// 12: Ignore
    /// </summary>
    ///................
    RTIgnore = (RT.RTRoot + 1),

    ///................
    /// <summary>
    /// 13: ReadyToCopy
    /// </summary>
    ///................
    RTReadyToCopy = (RT.RTIgnore + 1),

    ///................
    /// <summary>
    /// 14: Plausible
    /// </summary>
    ///................
    RTPlausible = (RT.RTReadyToCopy + 1),

    ///................
    /// <summary>
    /// 15: KrcRoot
    /// </summary>
    ///................
    RTKrcRoot = (RT.RTPlausible + 1),

    ///................
    /// <summary>
    /// 16: CommonOpen
    /// </summary>
    ///................
    RTCommonOpen = (RT.RTKrcRoot + 1),

    ///................
    /// <summary>
    /// 17: CommonFolder
    /// </summary>
    ///................
    RTCommonFolder = (RT.RTCommonOpen + 1),

    ///................
    /// <summary>
    /// 18: DenyOpen
    /// </summary>
    ///................
    RTDenyOpen = (RT.RTCommonFolder + 1),

    ///................
    /// <summary>
    /// 19: DenyFolder
    /// </summary>
    ///................
    RTDenyFolder = (RT.RTDenyOpen + 1),

    ///................
    /// <summary>
    /// 20: Aux (network resource that is no disk: printer ...)
    /// </summary>
    ///................
    RTAux = (RT.RTDenyFolder + 1),

    ///................
    /// <summary>
    /// 7: Universal (first network type without a file path)
    /// </summary>
    ///................
    RTUniversal = (RT.RTNetwPlaces),
  };

  ///.........................................................................
  /// <summary>
  /// IN: Image Number in DirIcons (ordered like RT)
  /// </summary>
  ///.........................................................................
  internal enum IN
  {
    ///................
    /// <summary>
    /// 0: Open folder
    /// </summary>
    ///................
    O = (RT.RTOpen),

    ///................
    /// <summary>
    /// 1: Closed folder
    /// </summary>
    ///................
    C = (RT.RTFolder),

    ///................
    /// <summary>
    /// 2: First device
    /// </summary>
    ///................
    P = (RT.RTRemovable),

    ///................
    /// <summary>
    /// 7: Network root
    /// </summary>
    ///................
    G = (RT.RTNetwPlaces),

    ///................
    /// <summary>
    /// 11: Local root
    /// </summary>
    ///................
    L = (RT.RTRoot),

    ///................
    /// <summary>
    /// 15: KRC root
    /// </summary>
    ///................
    KRC = (RT.RTKrcRoot),

    ///................
    /// <summary>
    /// 7: First network virtual image
    /// </summary>
    ///................
    Q1 = (RT.RTNetwPlaces),

    ///................
    /// <summary>
    /// 11: Last network virtual image
    /// </summary>
    ///................
    QK = (RT.RTRoot),
  };

  ///.........................................................................
  /// <summary>
  /// PathEvents: ids passed by SendInfo
  /// </summary>
  ///.........................................................................
  internal enum PathEvents
  {
    ///................
    /// <summary>
    /// 0: PathHidden
    /// </summary>
    ///................
    PathHidden = (0),

    ///................
    /// <summary>
    /// 1: DirChanged
    /// </summary>
    ///................
    DirChanged = (PathEvents.PathHidden + 1),

    ///................
    /// <summary>
    /// 2: DirCreated
    /// </summary>
    ///................
    DirCreated = (PathEvents.DirChanged + 1),

    ///................
    /// <summary>
    /// 3: DirDeleted
    /// </summary>
    ///................
    DirDeleted = (PathEvents.DirCreated + 1),

    ///................
    /// <summary>
    /// 4: DirRenamed
    /// </summary>
    ///................
    DirRenamed = (PathEvents.DirDeleted + 1),

    ///................
    /// <summary>
    /// 5: DirOnOtherDeleted
    /// </summary>
    ///................
    DirOnOtherDeleted = (PathEvents.DirRenamed + 1),

    ///................
    /// <summary>
    /// 6: DirOnOtherRenamed
    /// </summary>
    ///................
    DirOnOtherRenamed = (PathEvents.DirOnOtherDeleted + 1),
  };

}
