/*
 * Client side of a named-pipe link to a helper process. Init starts the executable if needed,
 * builds a channel factory and a channel, then calls the remote Init, retrying once a second for
 * about ten seconds. Objects returned by CreateMandant or InvokeMethod are registered and given
 * the live channel, so their own property calls go through it. Done detaches these objects,
 * Dispose closes the factory and kills the process, and a faulted factory triggers Dispose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.Threading;

namespace ATM
{
	public class AlibabaProxyClient : IDisposable, IAlibabaProxy
	{
		public IAlibabaProxy proxy
		{
			get { return _proxy; }
		}
		private IAlibabaProxy _proxy;
		private ChannelFactory<IAlibabaProxy> _factory;
		private Process _process;
		/// <summary>
		/// Every object that has been given the channel, kept so that Done can detach them all.
		/// </summary>
		private HashSet<IAlibabaObject> objects = new HashSet<IAlibabaObject>();

		public System.Exception Exception { get { return _exception; } }
		System.Exception _exception;

		public bool Init(out string message)
		{
			message = null;
			bool connecting = false;
			Stopwatch sw = new Stopwatch();
			sw.Start();
			// Example: if connecting keeps failing, each retry sleeps one second, and the loop
			// returns false once more than ten seconds have passed since the start.
			do
			{
				try
				{
					if (connecting)
					{
						Thread.Sleep(1000);
						if (sw.Elapsed.TotalSeconds > 10)
						{
							return false;
						}
					}

					// The process is kept across failed attempts, so it is started only once even
					// when the loop retries.
					if (_process == null)
					{
						string filename = "OBBENIX Exchange.exe";
						string fullname = Path.Combine(Environment.CurrentDirectory, filename);
						if (!File.Exists(fullname))
						{
							throw new FileNotFoundException(string.Format("File '{0}' not found", fullname));
						}
						_process = Process.Start(fullname);
						Thread.Sleep(100);
					}

					if (_factory == null)
					{
						_factory = new ChannelFactory<IAlibabaProxy>(
							new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport),
							new EndpointAddress(AlibabaTypes.URI)
						);
						_factory.Faulted += factory_Faulted;
					}

					if (_proxy == null)
					{
						_proxy = _factory.CreateChannel();
						// The ten-minute operation timeout is set only when the factory already
						// reports Opened.
						if (_factory.State == CommunicationState.Opened)
						{
							((IContextChannel)proxy).OperationTimeout = new TimeSpan(0, 10, 0);
						}
					}

					// A false from the remote Init ends the method with that message and no retry.
					if (!_proxy.Init(out message))
					{
						return false;
					}
				}
				catch (EndpointNotFoundException ex)
				{
					_exception = ex;
					message = ex.Message;
					connecting = true;

					AbortChannel();
					_proxy = null;
					_factory = null;
					continue;
				}
				catch (FileNotFoundException ex)
				{
					message = ex.Message;
					throw;
				}
				catch (System.Exception ex)
				{
					_exception = ex;
					message = ex.Message;
					connecting = true;

					AbortChannel();
					_proxy = null;
					_factory = null;
					continue;
				}

				// Reached only on success, which ends the loop.
				connecting = false;
			}
			while (connecting);
			message = null;
			return true;
		}

		public void Done()
		{
			if (_proxy != null)
				_proxy.Done();
			foreach (IAlibabaObject o in objects)
				o.SetProxy(null);
			objects.Clear();
		}

		public IAlibabaObject CreateMandant()
		{
			IAlibabaObject mandant = _proxy.CreateMandant();
			PrepareObject(mandant);
			return mandant;
		}

		public string ObjectName(IAlibabaObject obj)
		{
			return _proxy.ObjectName(obj);
		}

		public object GetProperty(IAlibabaObject obj, string property)
		{
			return _proxy.GetProperty(obj, property);
		}

		public object SetProperty(IAlibabaObject obj, string property, object value)
		{
			return _proxy.SetProperty(obj, property, value);
		}

		public object InvokeMethod(IAlibabaObject obj, string method, object[] args)
		{
			object result = _proxy.InvokeMethod(obj, method, args);
			IAlibabaObject o = result as IAlibabaObject;
			if (o != null)
			{
				PrepareObject(o);
				return o;
			}
			else
			{
				return result;
			}
		}

		public void Dispose()
		{
			if (_proxy != null)
			{
				try
				{
				}
				finally
				{
					_proxy = null;
				}
			}
			if (_factory != null)
			{
				ChannelFactory<IAlibabaProxy> factory = _factory;
				try
				{
					factory.Close();
				}
				catch
				{ }
				finally
				{
					_factory = null;
				}
			}
			if (_process != null)
			{
				Process process = _process;
				try
				{
					process.Kill();
				}
				catch
				{ }
				finally
				{
					process.Dispose();
					_process = null;
				}
			}
		}

		private void PrepareObject(IAlibabaObject obj)
		{
			if (!objects.Contains(obj))
			{
				objects.Add(obj);
				obj.SetProxy(_proxy);
			}
		}

		void factory_Faulted(object sender, EventArgs e)
		{
			Dispose();
		}

		/// <summary>
		/// Unhooks the Faulted handler before aborting, so the discarded factory can no longer
		/// trigger Dispose.
		/// </summary>
		private void AbortChannel()
		{
			ICommunicationObject channel = _proxy as ICommunicationObject;
			if (channel != null)
				channel.Abort();
			if (_factory != null)
			{
				_factory.Faulted -= factory_Faulted;
				_factory.Abort();
			}
		}
	}
}
