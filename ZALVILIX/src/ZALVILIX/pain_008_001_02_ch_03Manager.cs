/*
 * Adapts the pain.008.001.02 direct debit manager to the ch.03 schema by supplying that schema's
 * document, identification and account types, and by filling its initiating-party and remittance
 * fields. The overrides are hooks the base manager calls; remittance objects arrive untyped and
 * are reached through dynamic access.
 */
namespace ZALVILIX
{
    /// <summary>
    /// Provides several helper methods for easy recurring SEPA direct debit processing
    /// </summary>
    public class pain_008_001_02_ch_03Manager : pain_008_001Manager
    {
        public pain_008_001_02_ch_03Manager( IParty client ) : base( client, new pain_008_001_02_ch_03.Document() )
        {

            
        }

        public pain_008_001_02_ch_03Manager( pain_008_001_02_ch_03.Document document ) : base( document) { }
        protected override object CreatePersonID( )
        {
            return new pain_008_001_02_ch_03.PersonIdentification5( );
        }
        protected override void OnSetHeader( IParty client )
        {
            base.OnSetHeader( client );
        }
        protected override void OnSetSenderId( string senderId )
        {
            base.OnSetSenderId( senderId );
            // Runs after the base step and replaces the initiating party's identification with an
            // organisation ID whose Othr.Id holds the SEPA-converted sender ID.
            this.Document.CstmrDrctDbtInitn.GrpHdr.InitgPty.Id.Item = new pain_008_001_02_ch_03.OrganisationIdentification4()
            {
                Othr = new pain_008_001_02_ch_03.GenericOrganisationIdentification1()
                {  
                    Id =Obbenix.EPC21708.SepaTextConverter.SepaConvert( senderId),
                },
            };
        }

        /// <summary>
        /// Returns null if the base holds a document of another type.
        /// </summary>
        private pain_008_001_02_ch_03.Document Document => base.Document as pain_008_001_02_ch_03.Document;
        protected override object CreateAccountID()
        {
            return new pain_008_001_02_ch_03.GenericAccountIdentification1( );
        }


        /// <summary>
        /// Dynamic access means a missing member fails only at run time.
        /// </summary>
        protected override void OnSetCdtrRefInf( object rmtInfo, IDocumentInformation remittanceDocInfo )
        {
            (rmtInfo as dynamic).CdtrRefInf.Ref = remittanceDocInfo.Ref;
            (rmtInfo as dynamic).CdtrRefInf.Tp.CdOrPrtry.Item = remittanceDocInfo.Prtry;
        }


        protected override void OnAddUstrdRemittanceInfo( object transfer, string value )
        {
            // When a structured creditor reference is set, unstructured text is cleared, so the
            // two forms never coexist. Otherwise each call appends converted text with no
            // separator, so "A" then "B" gives "AB".
            if (( transfer as dynamic ).RmtInf.Strd.CdtrRefInf.Ref != null)
            {
                ( ( transfer as dynamic ).RmtInf ).Ustrd = null;
            }
            else
            {   // Only when no structured creditor reference is filled
                if ((( transfer as dynamic ).RmtInf).Ustrd == null)
                {       
                    (( transfer as dynamic ).RmtInf).Ustrd = Obbenix.EPC21708.SepaTextConverter.SepaConvert( value );
                }
                else
                {
                  (( transfer as dynamic ).RmtInf).Ustrd = (( transfer as dynamic ).RmtInf).Ustrd + Obbenix.EPC21708.SepaTextConverter.SepaConvert( value );
                }
            }
        }
    }

}
