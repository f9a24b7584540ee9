/*
 * A modal form that looks for a newer program version on an update server and downloads the setup
 * for the current architecture, and optionally for the other one as well. It then checks the
 * setup's embedded signature, chain and signer name before starting it. The constructors choose
 * the file providers, and InitForm wraps each provider in an UpdateManager. When the form is
 * shown, Work steps through UpdateStep on the UI thread. Server calls run on the thread pool while
 * the UI thread pumps messages. OnClosing and Work share cancelSource and step, so the user can
 * cancel between steps.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using PelriDor;
using System.Diagnostics;

namespace IxtaVik
{
	public class UpdateWindow : TzForm
	{
		/// <summary>
		/// Work moves through the steps in this order. Reaching completed is the only thing that
		/// lets OnClosing accept a close without asking.
		/// </summary>
		private enum UpdateStep
		{
			checkforupdates,
			downloadSetup,
			runSetup,
			completed
		};

		/// <summary>
		/// The three-argument constructor overwrites this. The other constructors keep the process
		/// bitness, because field initializers run before a constructor body.
		/// </summary>
		private bool _isx64Mode = Environment.Is64BitProcess;
		/// <summary>
		/// This is the version of the running program. Work and CheckUpdates compare the server's
		/// version against it.
		/// </summary>
		private Version _currentVersion = new Version(TzUtils.GetFileVersion());
		
		private System.Windows.Forms.ProgressBar pb_Progress;
		/// <summary>
		/// OnClosing cancels this when the user confirms. Work checks it after each step and then
		/// ends the form with DialogResult.Cancel.
		/// </summary>
		CancellationTokenSource cancelSource = new CancellationTokenSource();
		
		private StatusStrip statusStrip1;
		private ToolStripStatusLabel lbl_Text;
		/// <summary>
		/// When true, a second provider for the opposite architecture's folder, with its own
		/// manager, also downloads the other architecture's setup.
		/// </summary>
		bool _downloadBothVersions;

		IFileProvider _fileProvider;
		/// <summary>
		/// The alternative provider is set only by the constructors that use FenvaVikFileProvider.
		/// During download it is tried before the main provider.
		/// </summary>
		IFileProvider _alternativeFileProvider;
		IFileProvider _fileProviderSecond;

		UpdateManager _updateManager;
		UpdateManager _updateManagerSecond;
		UpdateManager _alternativeUpdateManager;

		/// <summary>
		/// These are the fixed connection values for the FTP providers that the constructors
		/// create.
		/// </summary>
		string _user = "update-user";
		string _pass = "<ftp-password>";
		string _address = "ftp.vendor.example";

		/// <summary>
		/// This is passed to SetupFilePathArgs to build the arguments for the setup process.
		/// </summary>
		public bool RunClient { get; set; } = true;

		/// <summary>
		/// When true, the user must confirm with OK before a newer version is downloaded.
		/// </summary>
		public bool WithQuestion { get; set; }

		public override bool IsConfigActive
		{
			get { return false; }
		}

		/// <summary>
		/// If a caller sets this before the form is shown, the check step skips asking the server.
		/// </summary>
		public Version UpdateVersion { get; set; }

		Version _preferredVersion;

		/// <summary>
		/// This starts at checkforupdates, the enum's zero value.
		/// </summary>
		UpdateStep step;

		public UpdateWindow(bool downloadBothVersion)
			: this(Environment.Is64BitProcess, null, downloadBothVersion)
		{ } 
	
		public UpdateWindow()
			: this(Environment.Is64BitProcess, null, false)
		{ }

		/// <summary>
		/// Throws on a missing file, a missing signature, a file that does not match its signature,
		/// a rejected chain or a wrong signer name; the installer is started only after all of these pass.
		/// </summary>
		public static void StartSetup(bool isx64Mode, bool runClient)
		{

			TzTypesSettings.LogMessage("UpdateWindow.StartSetup", string.Format("StartSetup {0}", isx64Mode ? "x64" : "x86"));

			// This is the same path the download step saves to for this architecture.
			string setupPath = TzTypesSettings.GetSetupPath(isx64Mode);

			if (!File.Exists(setupPath))
			{
				TzTypesSettings.LogMessage("UpdateWindow.StartSetup", string.Format("File '{0}' not found", setupPath));
				throw new Exception("File not found");
			}

			// The version details below are only logged. No check depends on them.
			FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(setupPath);
			TzTypesSettings.LogMessage("UpdateWindow.StartSetup", string.Format("File name : {0}", fvi.FileName));
			TzTypesSettings.LogMessage("UpdateWindow.StartSetup", string.Format("Original file name : {0}", fvi.OriginalFilename));
			TzTypesSettings.LogMessage("UpdateWindow.StartSetup", string.Format("Product name : {0}", fvi.ProductName));
			TzTypesSettings.LogMessage("UpdateWindow.StartSetup", string.Format("Product version : {0}", fvi.ProductVersion));
			TzTypesSettings.LogMessage("UpdateWindow.StartSetup", string.Format("Company name : {0}", fvi.CompanyName));
			TzTypesSettings.LogMessage("UpdateWindow.StartSetup", string.Format("File description : {0}", fvi.FileDescription));
			TzTypesSettings.LogMessage("UpdateWindow.StartSetup", string.Format("Legal copyright : {0}", fvi.LegalCopyright));

			X509Certificate2 certificate;
			try
			{
				// This throws when the file has no embedded signature. The catch below turns that
				// into the "signature not found" error.
				X509Certificate signer = X509Certificate.CreateFromSignedFile(setupPath);
				// The certificate alone proves nothing about the file: the signature must verify and
				// sign the file's Authenticode digest (the image without its checksum, its certificate
				// table entry and the table), which is the last bytes of the signed content.
				byte[] file = File.ReadAllBytes(setupPath);
				// The DOS header's field at 0x3C gives the offset of the PE header. Adding 24
				// skips the 4-byte PE signature and the 20-byte file header, landing on the
				// optional header. For example, 0x80 gives 0x98.
				int optionalHeader = BitConverter.ToInt32(file, 0x3C) + 24;
				// Magic 0x20B marks PE32+, whose data directories start 16 bytes later than
				// PE32's. The certificate table is directory entry 4, so it sits at 112+32=144 or
				// 96+32=128 bytes into the optional header.
				int certEntry = optionalHeader + (BitConverter.ToUInt16(file, optionalHeader) == 0x20B ? 144 : 128);
				// The certificate table entry holds a file offset, not a virtual address, followed
				// by the table's size.
				int certOffset = BitConverter.ToInt32(file, certEntry), certSize = BitConverter.ToInt32(file, certEntry + 4);
				// Each certificate table entry starts with an 8-byte header: a 4-byte length that
				// includes the header, then 2-byte revision and 2-byte type fields. The PKCS#7
				// blob is the length minus those 8 bytes.
				byte[] signature = new byte[BitConverter.ToInt32(file, certOffset) - 8];
				Array.Copy(file, certOffset + 8, signature, 0, signature.Length);
				SignedCms signedCms = new SignedCms();
				signedCms.Decode(signature);
				// Passing true verifies only the signature over the signed content, not the
				// signer's certificate. The chain is checked separately after this block.
				signedCms.CheckSignature(true);
				// The digest algorithm is taken from the first signer, so the local hash uses the
				// same algorithm as the signed digest.
				using (HashAlgorithm hash = HashAlgorithm.Create(signedCms.SignerInfos[0].DigestAlgorithm.FriendlyName))
				{
					// This hashes the file up to the 4-byte checksum field, which sits 64 bytes
					// into the optional header in both PE32 and PE32+.
					hash.TransformBlock(file, 0, optionalHeader + 64, null, 0);
					// This continues after the checksum and stops before the 8-byte certificate
					// table entry.
					hash.TransformBlock(file, optionalHeader + 68, certEntry - optionalHeader - 68, null, 0);
					// This continues after that entry and stops where the certificate table
					// starts.
					hash.TransformBlock(file, certEntry + 8, certOffset - certEntry - 8, null, 0);
					// The certificate table itself is skipped. Any bytes after it are hashed.
					hash.TransformFinalBlock(file, certOffset + certSize, file.Length - certOffset - certSize);
					byte[] content = signedCms.ContentInfo.Content;
					if (!content.Skip(content.Length - hash.Hash.Length).SequenceEqual(hash.Hash))
						throw new CryptographicException("The file does not match its digital signature");
				}
				certificate = new X509Certificate2(signer);
			}
			catch (Exception ex)
			{
				string message = "Invalid setup file. Digital signature not found";
				TzTypesSettings.LogMessage("UpdateWindow.StartSetup", message);
				TzTypesSettings.LogException("UpdateWindow.StartSetup", ex);
				throw new Exception(message, ex);
			}

			X509Chain chain = new X509Chain();
			// Revocation is checked online for every certificate except the root, waiting at most
			// one minute to fetch lists. No validation rule is relaxed.
			chain.ChainPolicy.RevocationFlag = X509RevocationFlag.ExcludeRoot;
			chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
			chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 1, 0);
			chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;

			// A chain that builds is only logged. The signer name is still checked below.
			if (chain.Build(certificate))
			{
				TzTypesSettings.LogMessage("UpdateWindow.StartSetup", string.Format("Publisher Information : {0}", certificate.SubjectName.Name));
				TzTypesSettings.LogMessage("UpdateWindow.StartSetup", string.Format("Valid From: {0}", certificate.GetEffectiveDateString()));
				TzTypesSettings.LogMessage("UpdateWindow.StartSetup", string.Format("Valid To: {0}", certificate.GetExpirationDateString()));
				TzTypesSettings.LogMessage("UpdateWindow.StartSetup", string.Format("Issued By: {0}", certificate.Issuer));
			}
			else
			{
				Console.WriteLine("Chain errors exists");

				string message = "Invalid setup file. Digital signature chain errors";
				TzTypesSettings.LogMessage("UpdateWindow.StartSetup", message);
				foreach (var v in chain.ChainStatus)
				{
					Console.WriteLine(v.StatusInformation);
					TzTypesSettings.LogMessage("UpdateWindow.StartSetup", v.StatusInformation);
				}

				using (var wf = new TzFormCertificateManagement())
				{
					wf.WithGUI = true;
					if (!wf.ValidateCertificate(Form.ActiveForm, "Example Vendor Ltd", certificate, chain))
						throw new Exception(message);
				}
			}

			// This runs on both chain paths. The signer's DNS name must match the expected vendor
			// name, ignoring case, or nothing is started.
			if (!TzIxtaVikHelper.EqualNoCase(certificate.GetNameInfo(X509NameType.DnsName, false), "Example Vendor Ltd"))
			{
				string message = "Invalid setup file. Invalid digital signature";
				TzTypesSettings.LogMessage("UpdateWindow.StartSetup", message);
				throw new Exception(message);
			}

			TzTypesSettings.LogMessage("UpdateWindow.StartSetup", string.Format("Run: '{0}' {1}", setupPath, TzTypesSettings.SetupFilePathArgs(runClient)));
			// Process.Start launches the setup and returns without waiting for it to finish.
			Process.Start(setupPath, TzTypesSettings.SetupFilePathArgs(runClient));
		}


		/// <summary>
		/// Joins the non-blank parts with forward slashes and skips null or whitespace parts. For
		/// example, ("Beta", "x64") gives "Beta/x64", ("", "x64") gives "x64", and all blank parts
		/// give an empty string. A single part is returned as it is.
		/// </summary>
		static string Combine(params string[] paths)
		{
			string result = string.Empty;
			foreach (var p in paths)
			{
				if (!string.IsNullOrWhiteSpace(p))
				{
					if (string.IsNullOrWhiteSpace(result))
						result = p;
					else
					{
						result = Path.Combine(result, p).Replace("\\", "/");
					}
				}
			}

			return result;
		}

		static string GetRootFolder(bool isx64Mode)
		{
			// A debug build reads from "Beta", and x64 from an "x64" subfolder. A release x86
			// build uses the server root.
			return Combine(TzTypesSettings.isDebugMode ? "Beta" : string.Empty, isx64Mode ? "x64" : string.Empty);
		}

		/// <summary>
		/// The other constructors pass no preferred version here. Only this constructor can set
		/// _downloadBothVersions, so it is the only one that creates the second provider.
		/// </summary>
		public UpdateWindow(bool isx64Mode, Version preferredVersion, bool downloadBothVersions)
			: base(false, true)
		{
			_isx64Mode = isx64Mode;
			_preferredVersion = preferredVersion;
			_downloadBothVersions = downloadBothVersions;
			_fileProvider = new FtpFileProvider(_user, _pass, _address, GetRootFolder(_isx64Mode));

			if (_downloadBothVersions)
			{
				_fileProviderSecond = new FtpFileProvider(_user, _pass, _address, GetRootFolder(!_isx64Mode));
			}


			InitForm();
		}

		/// <summary>
		/// This uses one FTP provider with the given credentials and folder. It has no alternative,
		/// no preferred version and no second architecture.
		/// </summary>
		public UpdateWindow(string login, string password, string server, string dir)
			: base(false, true)
		{
			_fileProvider = new FtpFileProvider(login, password, server, dir);

			InitForm();
		}

		/// <summary>
		/// The FenvaVik provider becomes the main one, with the FTP server as the alternative tried
		/// first during download.
		/// </summary>
		public UpdateWindow(string server, string login, string passKey, string certThumbprint, bool useSSL, Version preferredVersion)
			: base(false, true)
		{
			_preferredVersion = preferredVersion;
			_fileProvider = new FenvaVikFileProvider(this, server, login, string.Empty, passKey, certThumbprint, useSSL, _isx64Mode);
			_alternativeFileProvider = new FtpFileProvider(_user, _pass, _address, GetRootFolder(_isx64Mode));

			InitForm();
		}

		/// <summary>
		/// Same as the constructor above, except that the FenvaVik provider is built from a client
		/// manager.
		/// </summary>
		public UpdateWindow(TzBaseClientManager manager, Version preferredVersion)
			: base(false, true)
		{
			_preferredVersion = preferredVersion;
			_fileProvider = new FenvaVikFileProvider(this, manager, _isx64Mode);
			_alternativeFileProvider = new FtpFileProvider(_user, _pass, _address, GetRootFolder(_isx64Mode));

			InitForm();
		}

		/// <summary>
		/// This uses only the FenvaVik provider, with a password and no preferred version. There is
		/// no alternative provider.
		/// </summary>
		public UpdateWindow(string server, string login, string password, string passKey, string certThumbprint, bool useSSL)
			: base(false, true)
		{
			_fileProvider = new FenvaVikFileProvider(this, server, login, password, passKey, certThumbprint, useSSL, _isx64Mode);
			InitForm();
		}

		/// <summary>
		/// Every constructor calls this last because it builds the managers from the providers
		/// already set. InitializeComponent must create the progress bar and label before Work uses
		/// them.
		/// </summary>
		protected override void InitForm()
		{
			TzTypesSettings.LogMessage("UpdateWindow.Init", "");

			base.InitForm();
			InitializeComponent();
			_updateManager = new UpdateManager(_fileProvider);
			if (_downloadBothVersions) 
				_updateManagerSecond = new UpdateManager(_fileProviderSecond);

			if (_alternativeFileProvider != null)
			{
				_alternativeUpdateManager = new UpdateManager(_alternativeFileProvider);
			}
		}

		/// <summary>
		/// Work runs synchronously from the Shown event. The form stays responsive only because
		/// Work pumps messages while it waits.
		/// </summary>
		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			this.Text = TzLocalization.CreateText(275900, "Check for updates");
			pb_Progress.Style = ProgressBarStyle.Marquee;
			Activate();
			Work();
		}

		/// <summary>
		/// While the update is not completed, every close is cancelled. Answering Yes only requests
		/// cancellation, and Work closes the form once its current step returns and sees the token.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			TzTypesSettings.LogMessage("UpdateWindow.OnClosing", step.ToString());

			if (step != UpdateStep.completed)
			{
				e.Cancel = true;
				if (MessageBox.Show(this, TzLocalization.CreateToolTipText(275907, "Do you want cancel update?"), TzLocalization.CreateText(275907, "Cancel Update"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					lbl_Text.Text = TzLocalization.CreateText(275908, "Canceling...");
					if (_updateManager != null)
						_updateManager.Cancel();

					if (_alternativeUpdateManager != null)
						_alternativeUpdateManager.Cancel();

					cancelSource.Cancel();
				}
			}

			base.OnClosing(e);
		}

		public Version CheckUpdates(out string msg)
		{
			TzTypesSettings.LogMessage("UpdateWindow.CheckUpdates", "");
			try
			{
				Version version = _updateManager.GetLastVersion();
				if ((version == null) || (version <= _currentVersion))
				{
					TzTypesSettings.LogMessage("UpdateWindow.CheckUpdates", "You have latest version of Obbenix");
					msg = TzLocalization.CreateText(275903, "You have latest version of Obbenix");
					return null;
				}
				else
				{
					TzTypesSettings.LogMessage("UpdateWindow.CheckUpdates", version.ToString());
					msg = string.Empty;
					return version;
				}
			}
			catch (Exception ex)
			{
				TzTypesSettings.LogMessage("UpdateWindow.CheckUpdates", string.Format("Exception: {0}", ex.Message));
				msg = TzLocalization.CreateText(275906, "Exception: {0}", ex.Message);
				return null;
			}
		}

		/// <summary>
		/// This is the progress callback handed to SaveVersion. A positive percent shows the file
		/// name and percent in block style, and zero or less switches back to marquee. The bar
		/// keeps its default 0–100 range, so a higher percent would make the Value assignment
		/// throw.
		/// </summary>
		private void Handler(string fileName, int copyPercent)
		{
			if (copyPercent > 0)
			{
				lbl_Text.Text = string.Format("{0} - {1}%", fileName, copyPercent);
				pb_Progress.Value = copyPercent;
				pb_Progress.Style = ProgressBarStyle.Blocks;
			}
			else
			{
				pb_Progress.Style = ProgressBarStyle.Marquee;
			}
		}

		/// <summary>
		/// The loop repeats only while needReCall is false. Each successful step sets it to false
		/// and continues to the next step. Every other path ends the update, closes the form and
		/// returns.
		/// </summary>
		private void Work()
		{
			bool needReCall = true;
			string errMessage = null;

			do
			{
				TzTypesSettings.LogMessage("UpdateWindow.Work", string.Format("Run: {0}", step));

				needReCall = true;
				try
				{
					switch (step)
					{
						case UpdateStep.checkforupdates:
							if (UpdateVersion == null)
							{
								// The server query runs on the thread pool. This thread polls the
								// event every 100 ms and pumps messages in between, so the form
								// stays responsive and OnClosing can still run.
								ManualResetEvent e = new ManualResetEvent(false);
								ThreadPool.QueueUserWorkItem((x) =>
								{
									try
									{
										// A preferred version is requested from the server only
										// when the window's architecture differs from the
										// process's. Otherwise the latest version is requested.
										if (_preferredVersion == null || _isx64Mode == Environment.Is64BitProcess)
											UpdateVersion = _updateManager.GetLastVersion();
										else
											UpdateVersion = _updateManager.GetSpecificVersion(_preferredVersion);
									}
									catch (Exception ex)
									{
										// Errors are only logged. UpdateVersion stays null, and
										// the result is the "no update" message unless the
										// fallback below applies.
										TzTypesSettings.LogException("UpdateWindow.Work.ThreadPool.checkforupdates", ex);
									}
									finally
									{
										(x as ManualResetEvent).Set();
									}
								}, e);

								while (!e.WaitOne(100, false))
								{
									Application.DoEvents();
								}
							}

							// For the process's own architecture, a preferred version stands in
							// when the server returned nothing. It then still has to be newer than
							// the running version.
							if (UpdateVersion == null && _preferredVersion != null && _isx64Mode == Environment.Is64BitProcess)
								UpdateVersion = _preferredVersion;

							break;

						case UpdateStep.downloadSetup:
							pb_Progress.Style = ProgressBarStyle.Blocks;
							pb_Progress.Value = 0;

							ManualResetEvent downloadDone = new ManualResetEvent(false);
							Exception downloadError = null;
							ThreadPool.QueueUserWorkItem((x) =>
							{
								try
								{
									if (_alternativeUpdateManager != null)
									{
										try
										{
											// If the alternative server has the version, it alone
											// provides the download and the worker returns early.
											// That skips the main provider and the
											// second-architecture download. Failures are logged
											// and fall through to the main provider.
											var alternativeVersion = _alternativeUpdateManager.GetSpecificVersion(UpdateVersion);
											if (alternativeVersion != null)
											{
												_alternativeUpdateManager.SaveVersion(UpdateVersion, TzTypesSettings.GetSetupPath(_isx64Mode), this, this.Handler);
												return;
											}
										}
										catch (Exception ex)
										{
											TzTypesSettings.LogException("UpdateWindow.Work.ThreadPool.downloadSetup.A", ex);
										}
									}

									// The setup for this architecture is saved first. With
									// _downloadBothVersions, the other architecture's setup is
									// then saved to its own setup path.
									_updateManager.SaveVersion(UpdateVersion, TzTypesSettings.GetSetupPath(_isx64Mode), this, this.Handler);

									if (_downloadBothVersions)
										_updateManagerSecond.SaveVersion(UpdateVersion, TzTypesSettings.GetSetupPath(!_isx64Mode), this, this.Handler);
								}
								catch (Exception ex)
								{
									TzTypesSettings.LogException("UpdateWindow.Work.ThreadPool.downloadSetup", ex);
									downloadError = ex;
								}
								finally
								{
									(x as ManualResetEvent).Set();
								}
							}, downloadDone);
							while (!downloadDone.WaitOne(100, false))
							{
								Application.DoEvents();
							}
							// A failed download ends the update with its message; no setup is started.
							if (downloadError != null)
								throw downloadError;

							pb_Progress.Style = ProgressBarStyle.Marquee;
							break;
						case UpdateStep.runSetup:
							StartSetup(_isx64Mode, RunClient);
							break;
					}
					errMessage = null;
				}
				catch (Exception ex)
				{
					// A failing step's message is shown to the user at the end instead of moving
					// on.
					errMessage = ex.Message;
				}

				// Cancellation is checked before the step's result. A step that succeeded is
				// dropped if the user cancelled while it ran.
				if (cancelSource.IsCancellationRequested)
				{
					step = UpdateStep.completed;
					DialogResult = DialogResult.Cancel;
					Close();
					return;
				}

				if (string.IsNullOrEmpty(errMessage))
				{
					switch (step)
					{
						case UpdateStep.runSetup:
							break;
						case UpdateStep.checkforupdates:
							// The other architecture's preferred version, once found, is
							// downloaded without the version comparison or the question. For
							// example, if the preferred version 5.0 is found, it is downloaded
							// even when 5.0 is not newer than the running version.
							if (UpdateVersion != null && UpdateVersion == _preferredVersion && _isx64Mode != Environment.Is64BitProcess)
							{
								TzTypesSettings.LogMessage("UpdateWindow.Work", "Update is downloading...");
								lbl_Text.Text = TzLocalization.CreateText(275901, "Update is downloading...");
								step = UpdateStep.downloadSetup;
								needReCall = false;
								continue;
							}
							else if (UpdateVersion == null)
							{
								TzTypesSettings.LogMessage("UpdateWindow.Work", "There is no update on the server");
								errMessage = TzLocalization.CreateText(501595, "There is no update on the server");
							}
							else if (UpdateVersion <= _currentVersion)
							{
								TzTypesSettings.LogMessage("UpdateWindow.Work", "You have latest version of Obbenix");
								errMessage = TzLocalization.CreateText(275903, "You have latest version of Obbenix");
							}
							else
							{
								TzTypesSettings.LogMessage("UpdateWindow.Work", string.Format("There is a new version avaliable on the server: {0}. Do you want to download it?", UpdateVersion));
								if (WithQuestion)
								{
									// Choosing Cancel ends the update with DialogResult.Cancel and
									// shows no message.
									if (MessageBox.Show(this, string.Format(TzLocalization.CreateText(275902, "There is a new version avaliable on the server: {0}{x} Do you want to download it?"), UpdateVersion.ToString()), TzLocalization.CreateText(252011, "Obbenix Update"), MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
									{
										TzTypesSettings.LogMessage("UpdateWindow.Work", "Cancel");
										step = UpdateStep.completed;
										DialogResult = DialogResult.Cancel;
										Close();
										return;
									}
								}

								TzTypesSettings.LogMessage("UpdateWindow.Work", "Update is downloading...");
								lbl_Text.Text = TzLocalization.CreateText(275901, "Update is downloading...");
								step = UpdateStep.downloadSetup;
								needReCall = false;
								continue;
							}
							break;
						// Only a download without error reaches this, so the setup is started only
						// after that.
						case UpdateStep.downloadSetup:
							TzTypesSettings.LogMessage("UpdateWindow.Work", "Update is starting...");
							lbl_Text.Text = TzLocalization.CreateText(275909, "Update is starting...");
							step = UpdateStep.runSetup;
							needReCall = false;
							continue;
					}
				}
				// Reached after runSetup succeeds, or when any step yields a message to show. The step
				// is completed first: a modal form closes as soon as its DialogResult is set (Mono).
				step = UpdateStep.completed;
				// Only a successful runSetup arrives here without a message, so OK means the setup
				// was started.
				if (string.IsNullOrEmpty(errMessage))
				{
					DialogResult = DialogResult.OK;
				}
				else
				{
					TzTypesSettings.LogMessage("UpdateWindow.Work", errMessage);
					DialogResult = DialogResult.Cancel;
					// The full bar in block style marks the end when a message is shown.
					pb_Progress.Style = ProgressBarStyle.Blocks;
					pb_Progress.Value = pb_Progress.Maximum;

					InvisibleForm.ShowMessage(this, errMessage, TzLocalization.CreateText(252011, "Obbenix Update"), MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				Close();
				return;
			} while (!needReCall);
		}








		/// <summary>
		/// These are designer-generated settings for a fixed-size tool window with a progress bar
		/// above a status strip. InitForm calls this.
		/// </summary>
		private void InitializeComponent()
		{
			this.pb_Progress = new System.Windows.Forms.ProgressBar();
			this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this.lbl_Text = new System.Windows.Forms.ToolStripStatusLabel();
			this.statusStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// pb_Progress
			// 
			this.pb_Progress.Dock = System.Windows.Forms.DockStyle.Top;
			this.pb_Progress.Location = new System.Drawing.Point(4, 4);
			this.pb_Progress.Name = "pb_Progress";
			this.pb_Progress.Size = new System.Drawing.Size(456, 23);
			this.pb_Progress.TabIndex = 1;
			// 
			// statusStrip1
			// 
			this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lbl_Text});
			this.statusStrip1.Location = new System.Drawing.Point(4, 31);
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.Size = new System.Drawing.Size(456, 22);
			this.statusStrip1.TabIndex = 2;
			this.statusStrip1.Text = "statusStrip1";
			// 
			// lbl_Text
			// 
			this.lbl_Text.BackColor = System.Drawing.Color.Transparent;
			this.lbl_Text.Name = "lbl_Text";
			this.lbl_Text.Size = new System.Drawing.Size(0, 17);
			// 
			// UpdateWindow
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(464, 57);
			this.Controls.Add(this.statusStrip1);
			this.Controls.Add(this.pb_Progress);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximumSize = new System.Drawing.Size(480, 96);
			this.MinimumSize = new System.Drawing.Size(480, 96);
			this.Name = "UpdateWindow";
			this.Padding = new System.Windows.Forms.Padding(4);
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Update Obbenix";
			this.statusStrip1.ResumeLayout(false);
			this.statusStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
