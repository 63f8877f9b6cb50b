/*
 * Holds everything on one card and passes it between readers and writers: IFile.Read and
 * IFolderReader.ReadFiles fill it, and IWriter.WriteFiles reads from it. Fields, operators,
 * vehicles and implements sit in keyed BaseObjectCollections, while clients, farms, products,
 * crops, tasks and work orders sit in plain lists.
 */
using System.Collections.Generic;

namespace Brimeto.Ag.FarmModel
{
    /// <summary>
    /// Everything read from, or to be written to, one card.
    /// </summary>
    public class Summary
    {
        #region Public Properties

        public BaseObjectCollection<Field> Fields { get; } = new BaseObjectCollection<Field>();
        public BaseObjectCollection<Operator> Operators { get; } = new BaseObjectCollection<Operator>();
        public BaseObjectCollection<Vehicle> Vehicles { get; } = new BaseObjectCollection<Vehicle>();
        public BaseObjectCollection<Implement> Implements { get; } = new BaseObjectCollection<Implement>();
        public List<Client> Clients { get; } = new List<Client>();
        public List<Farm> Farms { get; } = new List<Farm>();
        public List<Product> Products { get; } = new List<Product>();
        public List<Crop> Crops { get; } = new List<Crop>();
        public List<Task> Tasks { get; } = new List<Task>();
        public List<WorkOrder> WorkOrders { get; } = new List<WorkOrder>();
        public List<LogMessage> LogMessages { get; } = new List<LogMessage>();
        /// <summary>
        /// The writer takes the folder manifest's name, uuid, product and serial from FileName,
        /// Guid, DisplayType and SerialNumber.
        /// </summary>
        public Source Source { get; set; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// The step after the last file is read: logs how many items the summary holds.
        /// </summary>
        public void FinalizeSummary()
        {
            // Keyed collections report TotalCount and lists report Count; clients, farms, crops
            // and work orders are left out of the message. Each call appends one more entry.
            LogMessages.Add(new LogMessage
            {
                StatusCode = StatusCode.Success,
                Message = $"Read {Fields.TotalCount} fields, {Products.Count} products, {Vehicles.TotalCount} vehicles, " +
                          $"{Implements.TotalCount} implements, {Operators.TotalCount} operators and {Tasks.Count} tasks"
            });
        }

        #endregion Public Methods
    }
}
