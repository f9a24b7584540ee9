using System;
using System.Data;
using IxtaVik;

namespace JalraRex
{
    /// <summary>
    /// Address list over all parties of the client, with no debtor or creditor restriction.
    /// </summary>
    class TzPartyAddressListReport : TzPartyBaseReport
    {
        internal override TzReportType Type
        {
            get { return TzReportType.rptPartyAddressList; }
        }
        /// <summary>
        /// Renvoie le dataSource de filtre du rapport
        /// </summary>
        /// <param name="TZ_CI">Connexion en cours</param>
        /// <param name="dtFilter">Table des filtres à remplir</param>
        /// <returns>Le code d'erreur</returns>
        internal override TzCommandError GetFilter(TzNetClient TZ_CI, DataTable dtFilter)
        {
            // The base must have created row 0 of m_reportFilter before personRoleFID is written
            // below.
            TzCommandError commandErr = base.GetFilter(TZ_CI, dtFilter);

            if (commandErr != TzCommandError.NoError)
            {
                return commandErr;
            }
            // Literal role value 1 is written here, while the debtor and creditor lists use
            // TzPersonRole values.
            m_reportFilter.Rows[0]["personRoleFID"] = 1;
            DataTable dataTable = null;

            // Recupération de la sélection actuelle
            // dataManager pour récupérer la sélection
            TzDBManager dataManager = new TzDBManager(TZ_CI, false);
            dataManager.Table = TzTable.AddressView;
            // sélection uniquement des champs voulus
            dataManager.SelFlt = dataManager.SelFlt.Empty;
            dataManager.SelFlt = dataManager.SelFlt | TzPartyFilter.pfID
                                                    | TzPartyFilter.pfCode
                                                    | TzPartyFilter.pfTitle
                                                    | TzPartyFilter.pfSearchName
                                                    | TzPartyFilter.pfAddress
                                                    | TzPartyFilter.pfPostCode
                                                    | TzPartyFilter.pfCity
                                                    | TzPartyFilter.pfCountry
                                                   ;
            dataManager.FrnFlt = dataManager.FrnFlt.Empty;
            // Recuperation du numéro de master en cours
            dataManager.Criteria.Add(TzPartyFilter.pfClient, TzSQLOperator.soEqual, TZ_CI.ClientID, true);
            // Ordering by code keeps the filter list stable between runs.
            dataManager.Order.Add(TzPartyFilter.pfCode);
            commandErr = dataManager.dbSelect(out dataTable);
            if (commandErr != TzCommandError.NoError)
            {
                return commandErr;
            }
            // Ajouter la table en out pour paramétrer le report
            AddOutReportFilterTable(TZ_CI, dataTable);

            return commandErr;
        }
    }
}
