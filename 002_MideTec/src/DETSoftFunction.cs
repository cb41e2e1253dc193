/*
 * Declares a flags enum of function states: zero for normal operation and one bit for picking a
 * cloud device.
 */
using System;
using System.Windows.Forms;
using System.Net.Sockets;
using HistoryView;
using LogView;
using HistogramView;
using IxviRen;
using MideTec.Properties;
using GraphView;
using MapView;
using ParamGridView;
using System.Net.NetworkInformation;
using System.Drawing.Imaging;
using LorbeTec;
using TelmeTro;
using Newtonsoft.Json;

namespace MideTec {
    [Flags]
    public enum DETSoftFunction {
        /// <summary>
        /// Zero has no bits set, so HasFlag(NormalState) is true for every value; test it by
        /// equality.
        /// </summary>
        NormalState         = 0,
        PickCloudDevice     = 1
    }
}
