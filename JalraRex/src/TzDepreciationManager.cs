/*
 * Handles the depreciation table with the shared table-manager logic, overriding nothing but the
 * table identity and an Init that switches to bulk insertion after the base setup.
 */
using JalraRex;
using IxtaVik;
using TelbeNix;

namespace JalraRex
{
	internal class TzDepreciationManager : TzTableManager
	{ 
		#region Properties
		//***************************** Properties *******************************
		//************************************************************************

		internal override IxtaVik.TzTable TableEnum
		{
			get { return IxtaVik.TzTable.tz_Depreciation; }
		}
		//************************************************************************
		#endregion Properties


		#region Public Methods (Override)
		//************************* Public Methods *******************************
		//************************************************************************

		internal override void Init()
		{
			base.Init();
			// Because this runs after base.Init(), the base cannot turn bulk insertion back off
			// during initialization for this manager.
			bulkInsert = true;
		}

		//************************************************************************
		#endregion Public Methods (Override)
	}//TzDepreciationManager : TzTableManager
}
