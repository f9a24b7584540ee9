namespace IxtaVik
{
	/// <summary>
	/// Параметры командной строки
	/// </summary>
	public enum TzCredentialCommandArg
	{
		/// <summary>
		/// сервер приложений
		/// </summary>
		[TzCommandLineAttribute(new[] { "server", "srv" }, true)]
		server,
		/// <summary>
		/// пользователь для соединения с OBBENIX
		/// </summary>
		[TzCommandLineAttribute(new[] { "login", "log" }, true)]
		login,
		/// <summary>
		/// пароль для входа в OBBENIX
		/// </summary>
		[TzCommandLineAttribute(new[] { "password", "pass" }, true)]
		pass,
		/// <summary>
		/// вход под нашим или заказчика
		/// </summary>
		[TzCommandLineAttribute(new[] { "syslogin", "syslog", "sl" }, true)]
		systemLogin,
		/// <summary>
		/// используемая папка
		/// </summary>
		[TzCommandLineAttribute(new[] { "folder", "path", "fld" }, true)]
		workFolder,
		/// <summary>
		/// работает по ssl
		/// </summary>
		[TzCommandLineAttribute(new[] { "ssl" }, false)]
		ssl,
		/// <summary>
		/// сертификат для ssl
		/// </summary>
		[TzCommandLineAttribute(new[] { "certThumbPrint", "sslCer" }, false)]
		certThumbPrint
	}
}
