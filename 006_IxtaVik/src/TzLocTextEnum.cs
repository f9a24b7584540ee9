namespace IxtaVik
{
	/// <summary>
	/// Texts of the programs that have no text id of their own; TzLocalization.GetEnumText gives
	/// their localized text (the texts below are the English defaults).
	/// </summary>
	public enum TzLocTextEnum
	{
		AtTime,
		CHECK_DB_CONNECTION,
		CONFIG_DB,
		DELETE_DB_CAPTION,
		DELETE_DB_INFO,
		DatabaseAllreadyExists,
		Day,
		EditObbenixInstanceError,
		InstallFailed,
		RemoveObbenixInstanceError,
		StartStopObbenixInstanceError,
		TZ_LOCAL_CUSTOM_ERR,
		Text_DBConnection,
		Text_DBCreate,
		Text_DBCreate_OK,
		Text_DBDrop,
		Text_DBDrop_OK,
		check_updates,
		exit,
		login,
		logout,
		msProcessing,
		refresh,
		service,
		service_exit,
		service_pause,
		service_restart,
		service_start,
		set_syslogin_password,
		show_messages,
		show_window,
		start_server,
		stop_server
	}
}
