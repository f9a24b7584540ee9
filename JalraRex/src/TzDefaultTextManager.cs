/*
 * Imports the default-text table through the shared table-manager pipeline, with a single change
 * from the base behaviour: Init turns on bulk insertion once the base initialization has finished.
 */
using JalraRex;
using IxtaVik;
using TelbeNix;

namespace JalraRex
{
	internal class TzDefaultTextManager : TzTableManager
	{
		#region Properties
		//***************************** Properties *******************************
		//************************************************************************

		internal override IxtaVik.TzTable TableEnum
		{
			get { return IxtaVik.TzTable.tz_DefaultText; }
		}
		//************************************************************************
		#endregion Properties


		#region Public Methods (Override)
		//************************* Public Methods *******************************
		//************************************************************************

		internal override void Init()
		{
			base.Init();
			// Assigned after base.Init() returns, so bulk insertion is on for this table whatever
			// value the base initialization gave the flag.
			bulkInsert = true;
		}

		//************************************************************************
		#endregion Public Methods (Override)
	}//TzDefaultTextManager : TzTableManager
}
