using System;
using System.Data;
using IxtaVik;

namespace JalraRex
{
    /// <summary>
    /// Gère le rapport liste des créditeurs
    /// </summary>
    class TzCreditorsListReport : TzPartyBaseReport
    {
        /// <summary>
        /// Renvoie le rapport en cours
        /// </summary>
        internal override TzReportType Type
        {
            get { return TzReportType.rptCreditorsList; }
        }

        /// <summary>
        /// Renvoie le dataSource de filtre du rapport
        /// </summary>
        /// <param name="TZ_CI">Connexion en cours</param>
        /// <param name="dtFilter">Table des filtres à remplir</param>
        /// <returns>Le code d'erreur</returns>
        internal override TzCommandError GetFilter(TzNetClient TZ_CI, DataTable dtFilter)
        {
            // As in the other lists, a base failure is returned before the row is written.
            TzCommandError commandErr = base.GetFilter(TZ_CI, dtFilter);
            if (commandErr != TzCommandError.NoError)
            {
                return commandErr;
            }
            // The creditor role goes into row 0, which the base report filter is expected to hold.
            m_reportFilter.Rows[0]["personRoleFID"] = (int)TzPersonRole.prCreditor;
            // Stocke la table de filtre
            DataTable dataTable = null;
            // Recupération du code et raison sociale des tiers
            TzDBManager dataManager = new TzDBManager(TZ_CI, false);
            dataManager.Table = TzTable.AddressView;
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
            //  Filtre créditeurs
            dataManager.Criteria.Add(TzPartyFrnFilter.ffIsCreditor, TzSQLOperator.soEqual, true, true);
            // Recuperation du numéro de master en cours
            dataManager.Criteria.Add(TzPartyFilter.pfClient, TzSQLOperator.soEqual, TZ_CI.ClientID, true);
            // Ordering by code matches the other party filter lists.
            dataManager.Order.Add(TzPartyFilter.pfCode);
            // Executer la requete
            commandErr = dataManager.dbSelect(out dataTable);
            if (commandErr != TzCommandError.NoError)
            {
                return commandErr;
            }
            // Ajouter la table en out pour paramétrer le report
            AddOutReportFilterTable(TZ_CI, dataTable);
            // Renvoie le code d'erreur
            return commandErr;
        }

        /// <summary>
        /// Renvoie le DataView du rapport
        /// </summary>
        internal override TzDataViewEnum DataViewType { get { return TzDataViewEnum.avCreditor; } }
    }
}
