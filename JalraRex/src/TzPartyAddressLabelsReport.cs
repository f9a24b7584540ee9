using System;
using System.Data;
using IxtaVik;

namespace JalraRex
{
    /// <summary>
    /// Classe gérant le rapport etiquette des tiers
    /// </summary>
    class TzPartyAddressLabelsReport : TzPartyBaseReport
    {
        /// <summary>
        /// Renvoie le rapport en cours
        /// </summary>
        internal override TzReportType Type
        {
            get
            {
                return TzReportType.rptPartyAddressLabels;
            }
        }

        /// <summary>
        /// Renvoie le paramètre décrivant si c'est une etiquette
        /// </summary>
        internal override bool IsLabel
        {
            // Marks this report as a label layout rather than a list.
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Renvoie le dataSource de filtre du rapport
        /// </summary>
        /// <param name="TZ_CI">Connexion en cours</param>
        /// <param name="dtFilter">Table des filtres à remplir</param>
        /// <returns>Le code d'erreur</returns>
        internal override TzCommandError GetFilter(TzNetClient TZ_CI, DataTable dtFilter)
        {
            // The base fills m_reportFilter first; the party list below is only loaded when that
            // succeeds.
            TzCommandError commandErr = base.GetFilter(TZ_CI, dtFilter);

            if (commandErr != TzCommandError.NoError)
            {
                return commandErr;
            }
            DataTable dataTable = null;

            // Recupération de la sélection actuelle
            // dataManager pour récupérer la sélection
            TzDBManager dataManager = new TzDBManager(TZ_CI, false);
            // The filter choices come from the address view and are limited to the columns the
            // party picker shows.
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
            // Clearing the foreign filter keeps joined columns out of this lightweight selection.
            dataManager.FrnFlt = dataManager.FrnFlt.Empty;
            // Recuperation du numéro de master en cours
            dataManager.Criteria.Add(TzPartyFilter.pfClient, TzSQLOperator.soEqual, TZ_CI.ClientID, true);
            // Parties are listed by code so the choice list has a stable order.
            dataManager.Order.Add(TzPartyFilter.pfCode);
            commandErr = dataManager.dbSelect(out dataTable);
            if (commandErr != TzCommandError.NoError)
            {
                return commandErr;
            }
            // Ajouter la table en out pour paramétrer le report
            AddOutReportFilterTable(TZ_CI, dataTable);

            // Here commandErr is always NoError, since every failure has already returned.
            return commandErr;
        }

        /// <summary>
        /// Renvoi les dataSources pour le body de rapport
        /// </summary>
        /// <param name="TZ_CI">Connexion en cours</param>
        /// <returns>Le code d'erreur</returns>
        internal override TzCommandError GetDataMember(TzNetClient TZ_CI)
        {
            // A missing or DBNull partyFID becomes -1, which means all parties of the client;
            // m_reportFilter must already hold a row, so GetFilter has to run first.
            TzCommandError err = TzCommandError.GeneralError;
            int partyF = Convert.IsDBNull(m_reportFilter.Rows[0]["partyFID"]) ? -1 : (int)m_reportFilter.Rows[0]["partyFID"];

            // Gestion de la recup des données
            // Instance de DBM utilisé dans le rapport
            TzDBManager dataManager = new TzDBManager(TZ_CI, false);

            TzDBDataViewManager dataViewManager = null;
            // Récup du dataViewManager par défaut
            err = TzDBDataViewManager.GetInstance(TZ_CI, ref dataViewManager);
            if (err != TzCommandError.NoError)
            {
                // si erreur et branche actuelle debtor ou creditor, on essaye avec la dataView de la branche
                if (TZ_CI.CurrentView != null)
                {
                    // A current view of creditor, debtor or party is reused so the labels follow
                    // the branch the user has open.
                    if (TZ_CI.CurrentView.DataViewEnum == TzDataViewEnum.avCreditor
                        || TZ_CI.CurrentView.DataViewEnum == TzDataViewEnum.avDebtor
                        || TZ_CI.CurrentView.DataViewEnum == TzDataViewEnum.avParty
                        )
                    {
                        err = TzDBDataViewManager.GetInstance(TZ_CI, TZ_CI.CurrentView.DataViewEnum, false, ref dataViewManager);
                        if (err != TzCommandError.NoError)
                        {
                            return err;
                        }
                    }
                    else
                    {
                        // si erreur et branche actuelle pas debtor ou creditor, on essaye avec la dataView de la classe
                        err = TzDBDataViewManager.GetInstance(TZ_CI, DataViewType, ref dataViewManager);
                        if (err != TzCommandError.NoError)
                        {
                            return err;
                        }
                    }
                }
                else
                {
                    // si erreur et pas de branche actuelle, on essaye avec la dataView de la classe
                    err = TzDBDataViewManager.GetInstance(TZ_CI, DataViewType, ref dataViewManager);
                    if (err != TzCommandError.NoError)
                    {
                        return err;
                    }
                }
            }

            // On masque les champs en "fonction"
            err = dataViewManager.FillDBManager(dataManager, false);
            if (err != TzCommandError.NoError)
            {
                return err;
            }

            // On sélectionne tous les champs de l'instance de dataManager
            dataManager.SelFlt = dataManager.SelFlt.All;
            dataManager.FrnFlt = dataManager.FrnFlt.All;
            // Recuperation du numéro de master en cours
            dataManager.Criteria.Add(TzPartyFilter.pfClient, TzSQLOperator.soEqual, TZ_CI.ClientID, true);
            // si on a le numéro du tiers, il est également mis en critêre
            if (partyF != -1)
            {
                dataManager.Criteria.Add(TzPartyFilter.pfID, TzSQLOperator.soEqual, partyF, true);
            }
            // The result goes into m_dataMember as the report body; on error the error code is
            // returned.
            err = dataManager.dbSelect(out m_dataMember);
            return err;
        }

    }
}
