using System;
using System.Data;
using System.Linq;
using TelbeNix;
using IxtaVik;

namespace JalraRex
{
    /// <summary>
    /// Client report base class
    /// </summary>
    internal abstract class TzClientBaseReport : TzReportBase
    {

        /// <summary>
        /// Creates the filter.
        /// </summary>
        /// <param name="TZ_CI">The C i.</param>
        /// <returns>TzCommandError.</returns>
        internal override TzCommandError CreateFilter(TzNetClient TZ_CI)
        {
            TzCommandError Err = base.CreateFilter(TZ_CI);
            if (Err != TzCommandError.NoError)
                return Err;
            // Add Special extract parameters
            m_reportFilter.Columns.Add("clientGUID", typeof(Guid));
            // Initialize to empty (all clients)
            m_reportFilter.Rows[0]["clientGUID"] = Guid.Empty;
            return TzCommandError.NoError;
        }

        /// <summary>
        /// Gets the data member.
        /// </summary>
        /// <param name="TZ_CI">The C i.</param>
        /// <returns>TzCommandError.</returns>
        internal override TzCommandError GetDataMember(TzNetClient TZ_CI)
        {
            // Guid.Empty selects every client the user can see.
            Guid gClientGUID = (Guid)m_reportFilter.Rows[0]["clientGUID"];
            // All clients
            TzDataTable dtClients = TZ_CI.GetUserClients();
            if (gClientGUID == Guid.Empty)
            {
                m_dataMember = dtClients.Export();
            }
            else
            {
                // SingleOrDefault throws if two rows share the GUID and returns null if there is
                // none.
                TzDataRow dtClient = ((from TzDataRow c in dtClients.Rows where c[TzClientFilter.Client].GuidValue == gClientGUID select c).SingleOrDefault());
                if (dtClient != null)
                    m_dataMember = dtClient.ExportToDataTable();
                else
                {
                    // Empty dataset
                    dtClients.Rows.Clear();
                    m_dataMember = dtClients.Export();
                }
            }
            // The report layout binds to the table name Clients.
            m_dataMember.TableName = "Clients";
            return TzCommandError.NoError;
        }

        /// <summary>
        /// Gets the filter.
        /// </summary>
        /// <param name="TZ_CI">The C i.</param>
        /// <param name="dtFilter">The dt filter.</param>
        /// <returns>TzCommandError.</returns>
        internal override TzCommandError GetFilter(TzNetClient TZ_CI, DataTable dtFilter)
        {
            TzCommandError Err = base.GetFilter(TZ_CI, dtFilter);
            if (Err != TzCommandError.NoError)
                return Err;

            // The filter gets the user's full client list, whatever clientGUID is set to.
            AddOutReportFilterTable(TZ_CI, TZ_CI.GetUserClients().Export());

            return Err;
        }
    }
}
