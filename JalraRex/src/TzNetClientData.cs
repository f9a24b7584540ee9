using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxtaVik;
using TelbeNix;

namespace JalraRex
{
  internal class TzNetClientData : IEnumerable
  {
		public void Add(INetClient netClient)
		{
			lock (syncRoot)
			{
				listClients.Add(netClient);
			}
		}

		public bool Remove(INetClient netClient)
		{
			lock (syncRoot)
			{
				return listClients.Remove(netClient);
			}
		}

		public int Count
		{
			get
			{
				lock (syncRoot)
				{
					return listClients.Count;
				}
			}
		}

		public IEnumerator GetEnumerator()
		{
			lock (syncRoot)
			{
				return new List<INetClient>(listClients).GetEnumerator();
			}
		}

		private object syncRoot = new object();
    List<INetClient> listClients = new List<INetClient>();
  }

	public class AsyncClientData : IDisposable
	{
		public DataSet ds = new DataSet();
		public TzCommandError err;
		public object obj;
		public System.Threading.ManualResetEvent mre = new System.Threading.ManualResetEvent(false);
    bool isDisposed;

    public void Reset()
    {
      if (isDisposed)
        return;
      mre.Reset();
      ds.Clear();
      err = TzCommandError.C_ERR_NO_ERROR;
    }
    public void Callback(TzQuery readQuery)
    {
      if (isDisposed)
        return;
      err = readQuery.Result;
		  ds         = readQuery.DS;
      readQuery.DS = null;
      mre.Set();
    }
    public void Dispose()
    {
      if (isDisposed)
        return;
      isDisposed = true;
      if (ds != null)
      {
        ds.Dispose();
        ds = null;
      }
      if (mre != null)
      {
        mre.Set();
        mre.Dispose();
        mre = null;
      }
    }

		public TzCommandError FillDS(DataSet ds_out)
		{
      while (ds.Tables.Count > 0)
			{
				DataTable dataTable = ds.Tables[0];
				ds.Tables.RemoveAt(0);
				ds_out.Tables.Add(dataTable);
			}
			return err;
		}
		public void Cancel()
		{
			err = TzCommandError.C_ERR_COMMAND_CANCELED;
			mre.Set();
		}
		public void Abort()
		{
			err = TzCommandError.C_ERR_CONNECTION_FAILED;
			mre.Set();
		}
		public bool Wait(int millisecondsTimeout)
		{
			return mre.WaitOne(millisecondsTimeout, false);
		}
	}

	public class ClientDataCache
	{
    /// <summary>
    /// Liefert als neue Liste die aktuell enthaltenen Geschäftsjahre. Diese können entfernt werden, ohne daß
    /// die interne Datenliste verändert wird.
    /// </summary>
		public List<TzDataRow> FiscalYears
		{
      get
      {
        lock (TzSQLHelper.syncClientDataCache)
        {
          List<TzDataRow> clone_fiscalYears = new List<TzDataRow>(_listFiscalYears.Count);
          foreach (TzDataRow fiscalYear in _listFiscalYears)
            clone_fiscalYears.Add(new TzDataRow(fiscalYear, false));
          return clone_fiscalYears;
        }
      }
		}
    public List<TzDataRow> VATPeriods
		{
      get
      {
        lock (TzSQLHelper.syncClientDataCache)
        {
          List<TzDataRow> clone_vatPeriods = new List<TzDataRow>(_listVATPeriods.Count);
          foreach (TzDataRow vatperiod in _listVATPeriods)
            clone_vatPeriods.Add(new TzDataRow(vatperiod, false));
          return clone_vatPeriods;
        }
      }
		}
    public void Clear()
		{
			lock (TzSQLHelper.syncClientDataCache)
			{
				_listFiscalYears.Clear();
				_listVATPeriods .Clear();
			}
		}
		public void AddFiscalYears(List<TzDataRow> fiscalYears)
		{
			lock (TzSQLHelper.syncClientDataCache)
			{
				foreach (TzDataRow fiscalYear in fiscalYears)
					_listFiscalYears.Add(fiscalYear);
			}
		}
		public void RefreshFiscalYears(TzDataTable dt_FiscalYear)
		{
			lock (TzSQLHelper.syncClientDataCache)
			{
				foreach (TzDataRow dr in dt_FiscalYear.Rows)
				{
					TzDataRow dr_FiscalYear = _listFiscalYears.Find(delegate (TzDataRow item) { return item.ID == dr.ID; });
					if (dr_FiscalYear == null)
						_listFiscalYears.Add(dr);
					else
            dr_FiscalYear.Import(dr);
				}
			}
		}
		public void DeleteFiscalYears(List<int> fiscalYearIDs)
		{
			HashSet<int> hash = new HashSet<int>(fiscalYearIDs);
			lock (TzSQLHelper.syncClientDataCache)
			{
				foreach (TzDataRow fiscalYear in _listFiscalYears.Where(item => hash.Contains(item.ID)).ToArray())
					_listFiscalYears.Remove(fiscalYear);
			}
		}
		public void AddVATPeriods(List<TzDataRow> vatPeriods)
		{
			lock (TzSQLHelper.syncClientDataCache)
			{
				foreach (TzDataRow vatPeriod in vatPeriods)
					_listVATPeriods.Add(vatPeriod);
				SetDateFrom();
			}
		}
		public void RefreshVATPeriods(TzDataTable dt_VATPeriod)
		{
			lock (TzSQLHelper.syncClientDataCache)
			{
				foreach (TzDataRow dr in dt_VATPeriod.Rows)
				{
					TzDataRow dr_VATPeriod = _listVATPeriods.Find(delegate (TzDataRow item) { return item.ID == dr.ID; });
					if (dr_VATPeriod == null)
						_listVATPeriods.Add(dr);
					else
						dr_VATPeriod.Import(dr);
				}
				SetDateFrom();
			}
		}
		public void DeleteVATPeriods(List<int> vatPeriodIDs)
		{
			HashSet<int> hash = new HashSet<int>(vatPeriodIDs);
			lock (TzSQLHelper.syncClientDataCache)
			{
				foreach (TzDataRow fiscalYear in _listVATPeriods.Where(item => hash.Contains(item.ID)).ToArray())
					_listVATPeriods.Remove(fiscalYear);
			}
		}
		void SetDateFrom()
		{
			TzDataRow dr_prev = null;
			foreach (TzDataRow vatPeriod in _listVATPeriods)
			{
				if (dr_prev != null)
					dr_prev[TzVATPeriodFrnFilter.DateFrom].Value = vatPeriod[TzVATPeriodFilter.DateTo].DateValue.AddDays(-1);
				dr_prev = vatPeriod;
			}
			// The last period has no next one: it stays open.
			if (dr_prev != null)
				dr_prev[TzVATPeriodFrnFilter.DateFrom].Value = DateTime.MaxValue;
		}
		List<TzDataRow> _listFiscalYears = new List<TzDataRow>();
		List<TzDataRow> _listVATPeriods  = new List<TzDataRow>();
	}
	public class ClientCache : IEnumerable<TzDataRow>
	{
		List<TzDataRow> _listClients = new List<TzDataRow>();
    System.Collections.Concurrent.ConcurrentDictionary<Guid, ClientDataCache> dictClientData = new System.Collections.Concurrent.ConcurrentDictionary<Guid, ClientDataCache>();

		public List<TzDataRow> Clients
		{
			get
			{
				lock (TzSQLHelper.syncListClients)
				{
					List<TzDataRow> clone_listClients = new List<TzDataRow>(_listClients.Count);
					foreach (TzDataRow dr in _listClients)
						clone_listClients.Add(new TzDataRow(dr,false));
					clone_listClients.Sort((x, y) => x[TzClientFilter.FN_Name].StringTrimValue.CompareTo(y[TzClientFilter.FN_Name].StringTrimValue));
					return clone_listClients;
				}
			}
		}
    /// <summary>
    /// Liefert als neue Liste die aktuell enthaltenen Geschäftsjahre. Diese können entfernt werden, ohne daß
    /// die interne Datenliste verändert wird.
    /// </summary>
    public List<TzDataRow> FiscalYears
		{
			get
			{
				lock (TzSQLHelper.syncListClients)
				{
					List<TzDataRow> listFY = new List<TzDataRow>();
					foreach (TzDataRow dr in _listClients)
					{
						Guid clientGUID = dr[TzClientFilter.GUID].GuidValue;
						ClientDataCache data = GetData(clientGUID);
						listFY.AddRange(data.FiscalYears);
					}
					return listFY;
				}
			}
		}
		public List<TzDataRow> VATPeriods
		{
			get
			{
				lock (TzSQLHelper.syncListClients)
				{
					List<TzDataRow> listFY = new List<TzDataRow>();
					foreach (TzDataRow dr in _listClients)
					{
						Guid clientGUID = dr[TzClientFilter.GUID].GuidValue;
						ClientDataCache data = GetData(clientGUID);
						listFY.AddRange(data.VATPeriods);
					}
					return listFY;
				}
			}
		}
		public TzDataRow this[Guid index]
		{
			get
			{
				if (index == Guid.Empty)
					return null;
				lock (TzSQLHelper.syncListClients)
				{
					return _listClients.Find(x => x[TzClientFilter.GUID].GuidValue == index);
				}
			}
		}
    public ClientDataCache GetData(Guid clientGUID)
		{
      if (dictClientData.ContainsKey(clientGUID))
        return dictClientData[clientGUID];

      ClientDataCache cache = new ClientDataCache();
      dictClientData.AddOrUpdate(clientGUID,cache, 
        (key, oldValue) =>
        {
          cache = dictClientData[clientGUID];
          return cache;
        }
      );        
      return cache;
    }

    public TzDataRow FindClient(Guid clientGUID)
		{
			if (clientGUID == Guid.Empty)
				return null;
			return this[clientGUID];
		}
		public TzDataRow FindClient(int clientFID)
		{
			if (clientFID == -1)
				return null;
			lock (TzSQLHelper.syncListClients)
			{
				return _listClients.Find(x => x.ID == clientFID);
			}
		}
		public TzDataRow FindClient(string clientName)
		{
			if (string.IsNullOrWhiteSpace(clientName))
				return null;
			lock (TzSQLHelper.syncListClients)
			{
				return _listClients.Find(x => TzIxtaVikHelper.EqualNoCase(x[TzClientFilter.FN_Name].StringTrimValue, clientName));
			}
		}
    public TzDataRow FindClient(int clientFID, string dbID)
    {
      if (clientFID == -1)
        return null;
      lock (TzSQLHelper.syncListClients)
      {
        return _listClients.Find(x => x.ID == clientFID && TzIxtaVikHelper.EqualNoCase(x[TzClientFrnFilter.DBID].StringTrimValue, dbID));
      }
    }
    public void Clear()
		{
			lock (TzSQLHelper.syncListClients)
			{
				_listClients.Clear();
			}
      dictClientData.Clear();
		}
		public void Add(TzDataTable dt_Client)
		{
			lock (TzSQLHelper.syncListClients)
			{
				foreach (TzDataRow dr in dt_Client.Rows)
				{
          Guid clientGUID = dr[TzClientFilter.GUID].GuidValue;
          TzDataRow drFound = this[clientGUID];
          if (drFound != null)
          {
            TzServer.LogMessage("ClientsCache.Add", string.Format("Database '{0}' and database '{1}' contains the same client '{2}'. GUID: {3}", dr[TzClientFrnFilter.DBID].StringTrimValue, drFound[TzClientFrnFilter.DBID].StringTrimValue, dr[TzClientFilter.FN_Name].StringTrimValue, dr[TzClientFilter.GUID].StringTrimValue));
            continue;
          }
          _listClients.Add(dr);
				}
			}
		}
    public void AddFiscalYears(string dbID, TzDataTable dt)
    {
      Dictionary<Guid, List<TzDataRow>> dictClientFiscalYear = new Dictionary<Guid, List<TzDataRow>>();
      foreach (TzDataRow fiscalYear in dt.Rows)
      {
        Guid clientGUID = fiscalYear[TzFiscalYearFrnFilter.ClientGUID].GuidValue;
        List<TzDataRow> list_fiscalYears = null;
        if (dictClientFiscalYear.ContainsKey(clientGUID))
          list_fiscalYears = dictClientFiscalYear[clientGUID];
        else
        {
          list_fiscalYears = new List<TzDataRow>();
          dictClientFiscalYear.Add(clientGUID, list_fiscalYears);
        }
        list_fiscalYears.Add(fiscalYear);
      }
      Guid[] clientGUIDs = null;
      lock (TzSQLHelper.syncListClients)
      {
        clientGUIDs = _listClients.Where(item => TzIxtaVikHelper.EqualNoCase(item[TzClientFrnFilter.DBID].StringTrimValue, dbID)).Select(item => item[TzClientFilter.GUID].GuidValue).ToArray();
      }

      foreach (Guid clientGUID in clientGUIDs)
      {
        ClientDataCache data = GetData(clientGUID);
        if (!dictClientFiscalYear.ContainsKey(clientGUID))
          throw new Exception("ClientCache.AddFiscalYears: FiscalYears not exists for client: " + clientGUID);
        data.AddFiscalYears(dictClientFiscalYear[clientGUID]);
      }
    }
    public void AddVATPeriods(string dbID, TzDataTable dt)
    {
      Dictionary<Guid, List<TzDataRow>> dictClientVATPeriod = new Dictionary<Guid, List<TzDataRow>>();
      foreach (TzDataRow vatPeriod in dt.Rows)
      {
        Guid clientGUID = vatPeriod[TzVATPeriodFrnFilter.ClientGUID].GuidValue;
        List<TzDataRow> list_vatPriods = null;
        if (dictClientVATPeriod.ContainsKey(clientGUID))
          list_vatPriods = dictClientVATPeriod[clientGUID];
        else
        {
          list_vatPriods = new List<TzDataRow>();
          dictClientVATPeriod.Add(clientGUID, list_vatPriods);
        }
        list_vatPriods.Add(vatPeriod);
      }
      Guid[] clientGUIDs = null;
      lock (TzSQLHelper.syncListClients)
      {
        clientGUIDs = _listClients.Where(item => TzIxtaVikHelper.EqualNoCase(item[TzClientFrnFilter.DBID].StringTrimValue, dbID)).Select(item => item[TzClientFilter.GUID].GuidValue).ToArray();
      }

      foreach (Guid clientGUID in clientGUIDs)
      {
        ClientDataCache data = GetData(clientGUID);
        if (!dictClientVATPeriod.ContainsKey(clientGUID))
          throw new Exception("ClientCache.AddVATPeriods: VATPeriods not exists for client: " + clientGUID);
        data.AddVATPeriods(dictClientVATPeriod[clientGUID]);
      }
    }
    public void Refresh(TzDataRow dr_Client, bool delete = false)
		{
			lock (TzSQLHelper.syncListClients)
			{
        Guid clientGUID = dr_Client[TzClientFilter.GUID].GuidValue;
        if (clientGUID == Guid.Empty)
          throw new Exception("Client GUID is empty");
        TzDataRow dr = this[clientGUID];
        if (dr == null)
					_listClients.Add(new TzDataRow(dr_Client, false));
				else
				{
					if (delete)
						Delete(clientGUID);
					else
						dr.Import(dr_Client);
				}
			}
		}
		public void Delete(Guid clientGUID)
		{
			lock (TzSQLHelper.syncListClients)
			{
				List<TzDataRow> drs = _listClients.FindAll(x => x[TzClientFilter.GUID].GuidValue == clientGUID);
				while (drs.Count > 0)
				{
					TzDataRow dr = drs[0];
					drs.RemoveAt(0);
					_listClients.Remove(dr);
				}
			}
      ClientDataCache removed;
      dictClientData.TryRemove(clientGUID, out removed);
		}
    internal void Delete(List<TzDataRow> clients)
    {
      if (clients.Count == 0)
        return;
      List<Guid> list_ClientGUIDs = clients.Select(c => c[TzClientFilter.GUID].GuidValue).ToList();
      lock (TzSQLHelper.syncListClients)
      {
        foreach (Guid clientGUID in list_ClientGUIDs)
          Delete(clientGUID);
      }
    }
    IEnumerator<TzDataRow> IEnumerable<TzDataRow>.GetEnumerator()
		{
			lock (TzSQLHelper.syncListClients)
			{
				return new List<TzDataRow>(_listClients).GetEnumerator();
			}
		}
		IEnumerator IEnumerable.GetEnumerator()
		{
			lock (TzSQLHelper.syncListClients)
			{
				return _listClients.GetEnumerator();
			}
		}
    internal string GetClientNum(string clientName, out int num)
    {
      num = 1;
      int pos = clientName.LastIndexOf('#');
      int value;
      if ((pos >= 0) && int.TryParse(clientName.Substring(pos + 1), out value) && value > 0)
      {
        num = value;
        clientName = clientName.Substring(0, pos);
      }
      return clientName;
    }
    internal string CheckName(string clientName, bool add = true)
    {
      lock (TzSQLHelper.syncDictNums)
      {
        int num;
        Dictionary<string, TzNumberArray> dict_Clients_Num = new Dictionary<string, TzNumberArray>(StringComparer.OrdinalIgnoreCase);
        foreach (string name in Clients.Select(c => c[TzClientFilter.FN_Name].StringTrimValue).ToList())
        {
          string c_name = GetClientNum(name, out num);
          TzNumberArray list_num = new TzNumberArray();
          if (dict_Clients_Num.ContainsKey(c_name))
            list_num = dict_Clients_Num[c_name];
          else
            dict_Clients_Num[c_name] = list_num;
          list_num.Add(num);
        }
        string clientName2 = GetClientNum(clientName, out num);
        TzNumberArray list_num2 = new TzNumberArray();
        if (dict_Clients_Num.ContainsKey(clientName2))
          list_num2 = dict_Clients_Num[clientName2];
        else
          dict_Clients_Num[clientName2] = list_num2;
        int next_num = add ? list_num2.Add(num) : list_num2.TryAdd(num);
        if (next_num != num)
          return string.Format("{0}#{1}", clientName2, next_num);
        if (!add)
          list_num2.Add(num);
        return clientName;
      }
    }
  }
}
