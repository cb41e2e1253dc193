/*
 * Lists tree-view icon kinds as an internal enum whose values run consecutively from zero.
 */
namespace MideTec {
   internal enum TreeViewIcons
   {
      COMPUTER = 0,
      /// <summary>
      /// Each later member takes the next integer, so EMPTY is 1; inserting one shifts all that
      /// follow.
      /// </summary>
      EMPTY,
      ADDRESS_CONFLICT,

      DETECTOR_SYSAZA1,
      DETECTOR_SYSAZA1_OFFLINE,
      DETECTOR_SYSAZA1_FORCEDOFFLINE,
      DETECTOR_SYSAZA1_COMMISSIONED,

      DETECTOR_SYSAZA1_STATUS,

      DETECTOR_SYSAZA3,
      DETECTOR_SYSAZA3_OFFLINE,
      DETECTOR_SYSAZA3_FORCEDOFFLINE,
      DETECTOR_SYSAZA3_COMMISSIONED,

      PORT_CLOSED,
      PORT_OPEN,
      PORT_UNAVAILABLE,

      PARKING_BS,
      PARKING_BS_OFFLINE,
      PARKING_BS_AUTO1,
      PARKING_BS_AUTO2,
      PARKING_BS_COMMISSIONED,
      PARKING_BS_EXPIRED,

      CLOUD,
      PORTAL,

      PARKING_SD,
      PARKING_SD_AVAILABLE,
      PARKING_SD_OCCUPIED,
      PARKING_SD_TIMEOUT,
      PARKING_SD_ERROR,
      PARKING_SD_WARNING,

      TLS_GREEN,
      TLS_ORANGE,
      TLS_RED,
      TLS_OFF,

      /// <summary>
      /// As the last of 34 members, this is 33.
      /// </summary>
      CLOUDNOCONNECTION
   };

}
