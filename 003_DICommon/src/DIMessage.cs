using System;
using DataImporterDAO;

namespace DICommon
{
    /// <summary>
    /// A message reported to the dashboard, with the kind of report it belongs to and the colour
    /// it is shown in.
    /// </summary>
    public class DIMessage : ICloneable, IDisposable
    {
        public DIMessage()
        {
        }

        public DIMessage(DIEnum.ReportAction reportAction, string message) : this(reportAction, message, DIConst.DefaultColor)
        {
        }

        public DIMessage(DIEnum.ReportAction reportAction, string message, string color)
        {
            ReportAction = reportAction;
            Message = message;
            Color = color;
        }

        public DIEnum.ReportAction ReportAction { get; set; }

        public string Message { get; set; }

        public string Color { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// Holds no resource: state messages are shared between a dashboard and its clones, so
        /// disposing one dashboard must leave them readable.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
