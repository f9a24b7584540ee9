using System;
using System.Data;
using IxtaVik;

namespace JalraRex
{
    /// <summary>
    /// Gère le rapport liste des débiteurs
    /// </summary>
    class TzDebtorsListReport : TzPartyBaseReport
    {
        /// <summary>
        /// Renvoie le rapport en cours
        /// </summary>
        internal override TzReportType Type
        {
            get { return TzReportType.rptDebtorsList; }
        }

        /// <summary>
        /// Renvoie le dataSource de filtre du rapport
        /// </summary>
        /// <param name="TZ_CI">Connexion en cours</param>
        /// <param name="dtFilter">Table des filtres à remplir</param>
        /// <returns>Le code d'erreur</returns>
        internal override TzCommandError GetFilter(TzNetClient TZ_CI, DataTable dtFilter)
        {
            TzCommandError commandErr = base.GetFilter(TZ_CI, dtFilter);

            if (commandErr != TzCommandError.NoError)
            {
                return commandErr;
            }
            // Sets the role to debtor so the base report body is restricted the same way as the
            // choice list.
            m_reportFilter.Rows[0]["personRoleFID"] = (int)TzPersonRole.prDebtor;
            DataTable dataTable = null;

            // Recupération de la sélection actuelle
            // dataManager pour récupérer la sélection
            TzDBManager dataManager = new TzDBManager(TZ_CI, false);
            dataManager.Table = TzTable.AddressView;
            // sélection uniquement des champs voulus
            dataManager.SelFlt = dataManager.SelFlt.Empty;
            // Same column set as the other party lists, so the shared filter layout can bind to
            // it.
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
            // Filtre sur les débiteurs
            dataManager.Criteria.Add(TzPartyFrnFilter.ffIsDebtor, TzSQLOperator.soEqual, true, true);
            // Recuperation du numéro de master en cours
            dataManager.Criteria.Add(TzPartyFilter.pfClient, TzSQLOperator.soEqual, TZ_CI.ClientID, true);
            dataManager.Order.Add(TzPartyFilter.pfCode);
            // The returned table is published to the report only when the query succeeds.
            commandErr = dataManager.dbSelect(out dataTable);
            if (commandErr != TzCommandError.NoError)
            {
                return commandErr;
            }
            // Ajouter la table en out pour paramétrer le report
            AddOutReportFilterTable(TZ_CI, dataTable);

            return commandErr;
        }

        /// <summary>
        /// Renvoie le DataView du rapport
        /// </summary>
        internal override TzDataViewEnum DataViewType { get { return TzDataViewEnum.avDebtor; } }

    }
}
