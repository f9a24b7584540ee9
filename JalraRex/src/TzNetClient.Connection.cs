/*
 * Runs one client connection, either a system login when there is no TCP client or a network login
 * over a socket. Init sets up the login identity, rights object, command plugins and handler
 * table. ReceiveDataSubscribe posts zero-byte receives, and ReceiveDataCallback reads and
 * dispatches one TzQuery per wake-up, then re-subscribes. ProcessThreadMethod is a worker loop
 * that dequeues query items, runs them and then drains queued follow-up methods. Done clears the
 * shared running flag first and then tears everything down; every other method checks that flag
 * and stops once it is false.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Data.Common;
using System.Data.SqlClient;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Resources;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using IxtaVik;

namespace JalraRex
{
  #region TzNetClient
  public sealed partial class TzNetClient : INetClient, IDisposable, IQueryManager, IDBInfo, IObbenixInstanceManager, IDBInterface, IDBInfoProvider, IErrorManager
  {
    #region construct
    void Init() {
      // With no tcpClient the connection logs in as the configured system login at the current
      // login version; otherwise it records the remote endpoint and reads and writes through a
      // NetworkStream over the socket.
      TzServer.LogMessage("TzNetClient.Init", string.Format("ID: {0}", this.IDString));

      #region init: userName/loginVersion/asyncNetClients
      if (tcpClient == null) {
        userName = TzServer.Settings.Current.SysLogin;
        isSysLogin = true;
        loginVersion = TzTypesSettings.LoginVersion;
        TzServer.LogMessage("TzNetClient.Init", string.Format("ID: {0} isSysLogin, userName: {1}", this.IDString, this.userName));
      }
      else {
        remoteInfo = (IPEndPoint)tcpClient.Client.RemoteEndPoint;
        networkStream = new NetworkStream(tcpClient.Client);
        TzServer.LogMessage("TzNetClient.Init", string.Format("ID: {0} netLogin: {1}", this.IDString, this.remoteInfo));
      }
      #endregion

      sar = new SaR();

      #region init: dictHandlers/listServerCmdManager
      // RegisterCmd fills dictHandlers; CreateDialogGroupsSaveSar and Rights both map to the same
      // bllSetSaR handler.
      dictHandlers = new Dictionary<TzCommand, CmdEventHandler>();
      listServerCmdManager = new List<IServerCmdPlugin>();
      listServerCmdManager.Add(new TzCountryCmdPlugin(this));
      listServerCmdManager.Add(new TzCurrencyCmdPlugin(this));
      // The administration commands of the agent (AlmeDex) and the user dialogs (TelbeNix) whose handlers go by other names.
      RegisterCmd(TzCommand.ChangeSysLoginPass, bllSetPassword);
      RegisterCmd(TzCommand.CreateDataBase, bllDBCreate);
      RegisterCmd(TzCommand.ExecuteResultQuery, bllExecuteSqlQuery);
      RegisterCmd(TzCommand.GetLicenseInfo, GetLicenseInfo);
      RegisterCmd(TzCommand.CreateCompanyLicenses, GetCompanyLincenses);
      RegisterCmd(TzCommand.UpdateLicenseInfo, UpdateLicense);
      RegisterCmd(TzCommand.DeleteLicense, DeleteCompanyLicense);
      RegisterCmd(TzCommand.CreateDialogUsersSaveUser, bllSaveUserAccount);
      RegisterCmd(TzCommand.CreateDialogUsersDeleteUser, bllDeleteUserAccount);
      // The lambda reads the ds_in field when the command runs, not when it is registered, so it
      // always gets the input of the current command.
      RegisterCmd(TzCommand.CreateDialogUsersSaveUserClient, () => bllSetUsedClient(ds_in));
      RegisterCmd(TzCommand.CreateDialogGroupsSave, bllSaveUserGroup);
      RegisterCmd(TzCommand.CreateDialogGroupsGetSar, bllGetSaR);
      RegisterCmd(TzCommand.CreateDialogGroupsSaveSar, bllSetSaR);
      RegisterCmd(TzCommand.Rights, bllSetSaR);
      RegisterCmd(TzCommand.CreateDialogGroupsDelete, bllDeleteUserGroup);
      #endregion

      instanceSettings = TzServer.Settings.Current;
      BulkInsertLimit = 100;
    }
    #endregion
    #region Done
    void Done() {
      // running is cleared before any teardown, so a second call, or a callback that checks
      // running, returns early instead of repeating the shutdown.
      if (!running) {
        return;
      }
      running = false;

      try {
        lock (syncClose) {
          // Each async client is finished and removed from the front of the list under syncClose
          // until the list is empty.
          while (asyncNetClients.Count > 0) {
            asyncNetClients[0].Done();
            asyncNetClients.RemoveAt(0);
          }
        }
        TzServer.LogMessage("TzNetClient.Done", string.Format("ID: {0}", this.IDString));

        if (sqlHelper != null) {
          sqlHelper.Set();
        }
        // Setting verifyEvent wakes ProcessThreadMethod if it is waiting in its verification
        // branch; it then sees running is false and sets err to SQLOperationAborted.
        if (verifyEvent != null) {
          verifyEvent.Set();
        }
        Abort();

        #region shutdown: socket
        if (tcpClient != null) {
          try {
            if (tcpClient.Client != null) {
              // Shutting down both directions makes a pending BeginReceive complete, and
              // ReceiveDataCallback then returns because running is false.
              tcpClient.Client.Shutdown(SocketShutdown.Both);
            }
            tcpClient.Close();
          } catch (Exception exc1) {
            TzServer.LogException("TzNetClient.Done.tcpClient", exc1, true);
          } finally {
            // tcpClient is nulled even when closing throws, so ReceiveDataSubscribe returns early
            // from then on.
            tcpClient = null;
          }
        }
        #endregion

        if (breakEvent != null) {
          // breakEvent lets a TzQuery.WaitData in ReceiveDataCallback stop waiting.
          breakEvent.Set();
        }
        // The thread never joins itself, which would block forever when Done runs on the process
        // thread.
        if (processThread != null && processThread != Thread.CurrentThread) {
          if (syncThread != null) {
            // If syncThread is not already signalled, it is set to wake a loop blocked on an empty
            // queue, and the thread gets up to 1000 ms to exit before being aborted.
            if (!syncThread.WaitOne(0, false)) {
              syncThread.Set();
              if (processThread.IsAlive) {
                processThread.Join(1000);
              }
            }
            syncThread = null;
          }
          if (processThread.IsAlive) {
            processThread.Abort();
            processThread.Join();
          }
          processThread = null;
        }

        // The finally block still runs after this return, so unregistering and the Droped event
        // happen on both the normal and the exception path.
        return;
      } catch (Exception exc) {
        TzServer.LogMessage("TzNetClient.Done", string.Format("EXCEPTION; ID: {0}", this.IDString));
        TzServer.LogException("TzNetClient.Done", exc, true);
      } finally {
        // This has its own try so that a failing UninitClient or Droped handler is only logged.
        try {
          if (workEvent != null) {
            workEvent.Set();
          }

          if (server != null) {
            server.UninitClient(this);
          }

          #region Droped
          TzDelegateProvider.GenerateEvent(Droped);
          #endregion
        } catch (Exception exc) {
          TzServer.LogException("TzNetClient.Done [finally]", exc, true);
        }
      }
    }
    #endregion

    #region eventhandlers
    #region DataTransfer
    /// <summary>
    /// Called when the zero-byte receive completes. running is checked again after EndReceive
    /// because Done can run at the same time on another thread.
    /// </summary>
    void ReceiveDataCallback(IAsyncResult ar) {

      #region initialize: socket/loop
      Socket socket = null;
      Boolean loop = false;
      #endregion

      try {

        #region check
        if (!running) {
          return;
        }
        socket = (Socket)ar.AsyncState;
        if (socket == null) {
          throw new NullReferenceException("Socket is null");
        }
        socket.EndReceive(ar);
        if (!running) {
          return;
        }
        #endregion

        #region droping initSocketTimer
        // The first completed receive disposes the init timer, so a client that sends anything
        // within NetInitTimeout is not closed by it.
        if (initSocketTimer != null) {
          initSocketTimer.Dispose();
          initSocketTimer = null;
        }
        #endregion

        #region check available
        // No bytes available after the receive completes is treated as end of connection: loop
        // stays false and Close is queued below.
        loop = socket.Available > 0;
        if (loop) {
          if (!isAlive) {
            isAlive = true;
            sendingEvent.Set();
          }
          #endregion

          m_query = new TzQuery(m_query, false);
          // Both events are reset under their locks before waiting, so a signal left over from an
          // earlier query cannot cut this one short.
          lock (breakEventSync) { breakEvent.Reset(); }
          lock (resetEventSync) { resetEvent.Reset(); }
          bool read = false;
          if (m_query.WaitData(networkStream, breakEvent, resetEvent)) {

            TimerEx timer = null;
            // Keepalives are sent at half the net timeout while a long read runs, e.g. NetTimeout
            // 30 s gives 15000 ms. With NetTimeout 0 no timer is made, and using(null) is allowed.
            int interval = (int)TimeSpan.FromSeconds(TzTypesSettings.NetTimeout).TotalMilliseconds / 2;
            if (interval > 0) {
              timer = new TimerEx(OnReceiveTimer, interval, interval, null, null, false);
            }
            using (timer) {

              read = m_query.Read(NetStream);
            }
          }

          #region check read
          if (!running) {
            return;
          }
          if (read) {
            TzQuery query = null;
            TzQueryItem queryItem;
            // Re-subscribing only after Query returns means messages on one connection are handled
            // strictly one after another.
            Query(m_query, out query, null, out queryItem);
            DisposeQuery(query);
            ReceiveDataSubscribe();
          } else {
            // A failed read ends the connection. Only read and write errors are logged with the
            // query's exception; other states close without logging.
            loop = false;
            switch (m_query.state) {
            case TzQueryStateEnum.readError:
            case TzQueryStateEnum.writeError: {
                TzServer.LogMessage("TzNetClient.ReceiveDataCallback", m_query.exception.Message);
                TzServer.LogException("TzNetClient.ReceiveDataCallback", m_query.exception, false);
                break;
              }
            default:
              break;
            }
          }
          if (!running) {
            return;
          }
          #endregion
        }
      } catch (Exception exc) {
        loop = false;
        // After shutdown a disposed socket is expected, so it is ignored without logging.
        if (exc is ObjectDisposedException && !running) {
          return;
        }
        // When running is already false, the error is logged only if LogLevel is above zero.
        if (running || TzTypesSettings.LogLevel > 0) {
          TzServer.LogException("TzNetClient.ReceiveDataCallback", exc, false);
        }
      }

      #region check !loop
      if (!running) {
        return;
      }
      if (!loop) {
        try {
          ThreadPool.QueueUserWorkItem(delegate(Object x) {
            Close();
          });
        } catch (Exception exc) {
          TzServer.LogException("TzNetClient.ReceiveDataCallback !Close!", exc, false);
        }
      }
      #endregion
    }
    /// <summary>
    /// With init true, a one-shot timer (period -1) closes the client if no data arrives within
    /// NetInitTimeout. The zero-length buffer only waits for readability; the bytes themselves are
    /// read from the stream by TzQuery.
    /// </summary>
    void ReceiveDataSubscribe(Boolean init = false) {
      if (tcpClient == null) {
        return;
      }
      Socket socket = tcpClient.Client;
      if (init) {
        #region initSocketTimer
        int interval = (int)TimeSpan.FromSeconds(TzServer.Settings.NetInitTimeout).TotalMilliseconds;
        if (interval > 0) {
          initSocketTimer = new TimerEx(delegate (Object x) {
            if (IsRunning) {
              Close();
            }
          }, interval, -1, null, null, false);
        }
        #endregion
      }
      socket.BeginReceive(new Byte[] { }, 0, 0, SocketFlags.None, new AsyncCallback(ReceiveDataCallback), socket);
    }
    /// <summary>
    /// Sends an empty SYSSendAlive service query as a keepalive; failures are logged only while
    /// running.
    /// </summary>
    void OnReceiveTimer(Object state) {
      if (!running) {
        return;
      }
      try {
        using (TzQuery q = CreateQuery(TzCommand.SYSSendAlive)) {
          q.QueryType = TzQueryType.ClientService;
          q.Empty = true;
          SendQuery(q);
        }
      } catch (Exception exc) {
        if (running) {
          TzServer.LogException("TzNetClient.OnTimer", exc, true);
        }
      }
    }
    #endregion
    #endregion

    #region ProcessThreadMethod
    void ProcessThreadMethod() {

      // Signals whoever started the thread that the loop is now running.
      if (processThreadSync != null) {
        processThreadSync.Set();
      }

      err = TzCommandError.SUCCESS;
      TzQueryItem queryItem = null;
      try {

        commandInfo = TzAttributProvider.GetCommandAttribute(TzCommand.NONE);

        while (running) {

          // Verification mode: the previous command left err at clVerify. queryItem is not
          // replaced in this branch, so the same item is processed again after the wait.
          if (err == TzCommandError.clVerify) {
            // проверка времени отключения
            err = TzCommandError.SUCCESS;

            TimerEx timer = null;
            TimeSpan timeSpan = TimeSpan.FromSeconds(TzTypesSettings.NetTimeout);
            int interval = (int)timeSpan.TotalMilliseconds / 2;
            if (interval > 0) {
              timer = new TimerEx(OnReceiveTimer, interval, interval, null, null, false);
            }
            bool timeout = false;
            using (timer) {
              // Waits up to VerifyTimeout for verifyEvent, with keepalives sent meanwhile.
              if (!verifyEvent.WaitOne(TimeSpan.FromSeconds(TzTypesSettings.VerifyTimeout), false)) {
                timeout = true;
              }
            }
            // Later assignments override this one: for NETLogin a timeout sets nlLoginNotVerified
            // even after a cancel, and a stopped client always ends with SQLOperationAborted.
            if (verifyCancel) {
              err = TzCommandError.SQLOperationAborted;
              verifyCancel = false;
            }
            switch (verifyCmd) {
            case TzCommand.NETLogin: {

                if (timeout) {
                  err = TzCommandError.nlLoginNotVerified;
                } else {
                  // A verified login with a null verifyObject clears the pass key; otherwise the
                  // object is taken as the password and encoded.
                  if (verifyObject == null) {
                    verifyClientPassKey = null;
                  } else {
                    string password = (string)verifyObject;
                    verifyClientPassKey = TzUtils.EncodePassKey(password, null);
                  }
                }
                break;
              }

            }
            if (!running) {
              err = TzCommandError.SQLOperationAborted;
            }
          } else {
            verifyClientPassKey = null;

            // The thread blocks only when the queue is empty, and resets syncThread after waking
            // so the next empty queue blocks again.
            if (queryQueue.Count == 0 && syncThread != null) {
              syncThread.WaitOne();
            }
            if (syncThread != null) {
              syncThread.Reset();
            }
            if (!running) {
              return;
            }

            syncWork.Reset();
            syncAbort.Reset();
            queryItem = null;
            if (queryQueue.Count > 0) {
              queryItem = queryQueue.Dequeue();
            }

            // Waking with an empty queue makes the loop sleep 100 ms and try again, unless the
            // client is stopping.
            if (queryItem == null) {
              if (!running) {
                break;
              }
              Thread.Sleep(100);
              continue;
            }

            err = TzCommandError.SUCCESS;
          }

          // обработка
          ProcessMethod(queryItem);

          lock (allowAbortEvent) { allowAbortEvent.Reset(); }
          try {

            // обработчики из очереди queueMethods
            if (queueMethods.Count > 0) {
              // Every queued method gets the err left by this command. The queue is drained under
              // its lock, and any remaining items stay queued if the client stops or is aborted.
              TzCommandError procErr = err;
              lock (queueMethodsSync) {
                while (queueMethods.Count > 0) {
                  QueueMethodItem queueItem = (QueueMethodItem)queueMethods.Dequeue();
                  queueItem.method(procErr, queueItem.state);
                  if (!running || isAborted) {
                    break;
                  }
                }
              }
            }
            // A restart takes precedence over a pending start and clears both flags.
            if (isRestartNeeded) {
              server2.Restart();
              isRestartNeeded = false;
              isStartNeeded = false;
            } else if (isStartNeeded) {
              server2.Start();
              isStartNeeded = false;
            }
            if (isDropNeeded) {
              DropUser(TzLocalization.CreateText(510155, "The user has been droped because it is not present in the database"));
              isDropNeeded = false;
            }
          } catch (Exception exc) {
            TzServer.LogException("TzNetClient.ProcessMethods.Post", exc, true);
          }
          // prevCmd keeps the command just processed for the next iteration; cmdInfo is cleared so
          // it does not carry over.
          prevCmd = this.Cmd;
          cmdInfo = null;
        }
        return;
      } catch (ThreadAbortException exc1) {
        // ResetAbort stops the abort raised by Done from being re-thrown at the end of this
        // handler.
        Thread.ResetAbort();
        if (running || TzTypesSettings.LogLevel > 0) {
          TzServer.LogException("TzNetClient.ProcessThreadMethod0", exc1, true);
        }
        return;
      } catch (Exception exc) {
        if (running || TzTypesSettings.LogLevel > 0) {
          TzServer.LogException("TzNetClient.ProcessThreadMethod1", exc, true);
        }
      } finally {

        // All waiters are released however the loop ends. If the loop died while still running,
        // Close is queued so the connection does not stay open without a worker.
        if (syncWork != null) syncWork.Set();
        if (syncAbort != null) syncAbort.Set();
        if (processThreadSync != null) processThreadSync.Set();

        if (running) {
          ThreadPool.QueueUserWorkItem(delegate(Object x) {
            if (String.IsNullOrEmpty(Thread.CurrentThread.Name)) {
              Thread.CurrentThread.Name = "ProcessQueueUserWorkItemThread";
            }
            Close();
          });
        }
      }
    }

    #endregion
  }
  #endregion
}
