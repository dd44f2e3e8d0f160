using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Transactions;
using System.Web.Configuration;
using App.DocumentStorage;

namespace ImageGear.Web.DataProviders
{
	/// <summary>
	/// Represents a connection to a data source where document ImageArtD data is stored by the <see cref="ImageDataProvider"/>.
	/// </summary>
	/// <remarks>
	/// When your server side code calls <see cref="WebViewer.PrepareRequest(System.Web.HttpRequest, System.Web.HttpResponse, IWebConfigurableObject, Initialize(string, NameValueCollection)"/> method, it passes a request and response objects the WebViewer will use.
	/// In this call you can optionally pass to the WebViewer instance of the <see cref="SqlArtDataConnection"/> class, in which you are connected to <see cref="SqlImageDataProvider"/>.
	/// <para><code>webViewer1.PrepareRequest(HttpContext.Current.Request, HttpContext.Current.Response, new SqlImageDataProvider(), dataConnection);</code></para>
	/// WebViewer will use artDataConnection to resolve all possible calls to the ImageDataProvider methods if artDataConnection is passed, so all operation will be executed based on the common datasource connection.
	/// If you don't pass any artDataConnection or null then WebViewer and Config class will try to get ImageDataProvider and will use it for one operation.
	/// </remarks>
	public class SqlArtDataConnection : ArtDataConnection, IEnlistmentNotification
	{
		private SqlConnection m_sqlConnection;
		private Dictionary<string, SqlDocumentEntry> m_documents = new Dictionary<string, SqlDocumentEntry>();
		private bool m_enlisted = false;
		internal SqlArtDataConnection()
		{
			if (m_sqlConnection == null)
			{
				// The connection string name comes from SqlImageDataProvider.GetIdColumnName. A
				// missing entry throws NullReferenceException here.
				m_sqlConnection = new SqlConnection(WebConfigurationManager.ConnectionStrings[SqlImageDataProvider.GetIdColumnName()].ConnectionString);
			}
			// The connection stays open for the whole life of this object and is closed only in
			// Closed.
			m_sqlConnection.Open();
		}
		/// <summary>
		/// Opens document for ImageArtD reading and writing and returns an instance of <see cref="SqlDocumentConnection"/> that
		/// can either read or write or do both (depending of how <see cref="ImageArtDReadConfiguration"/> or <see cref="ImageArtDWriteConfiguration"/>
		/// class is parametrized).
		/// </summary>
		/// <param name="documentIdentifier">Documents id of name, that must be unique in data base for data provider.</param>
		/// <returns>An instance of <see cref="SqlDocumentConnection"/> that reads or writes a document provided by this provider in a specific data source.</returns>
		public override ArtDocumentDataConnection OpenDocument(string documentIdentifier)
		{
			return new SqlDocumentConnection(this, documentIdentifier);
		}
		#region IEnlistmentNotification Members

		/// <summary>
		/// Signals the transaction manager that this enlistment should commit
		/// </summary>
		/// <param name="enlistment"><see cref="Enlistment"/> to check.</param>
		public void Commit(Enlistment enlistment)
		{
			foreach (var kv in this.m_documents)
			{
				// Each SqlDocumentEntry is told the outcome only after commit; the entries
				// themselves decide what that means.
				kv.Value.AfterCommit();
			}

			InternalClear();
			enlistment.Done();
		}
		/// <summary>
		/// Signals the transaction manager that this enlistment is in doubt
		/// </summary>
		/// <param name="enlistment"><see cref="Enlistment"/> to check.</param>
		public void InDoubt(Enlistment enlistment)
		{
			foreach (var kv in this.m_documents)
			{
				// An in-doubt outcome is handled exactly like a rollback.
				kv.Value.AfterRollback();
			}
			InternalClear();
			enlistment.Done();
		}
		/// <summary>
		/// Signals the transaction manager to try to prepare
		/// </summary>
		/// <param name="preparingEnlistment"><see cref="PreparingEnlistment" /> contains the <see cref="Enlistment" /> and the <see cref="RecoveryInformation" /> BLOB.</param>
		public void Prepare(PreparingEnlistment preparingEnlistment)
		{
			preparingEnlistment.Prepared();
		}
		/// <summary>
		/// Signals the transaction manager that this enlistment should roll back
		/// </summary>
		/// <param name="enlistment"><see cref="Enlistment"/> to check.</param>
		public void Rollback(Enlistment enlistment)
		{
			foreach (var kv in this.m_documents)
			{
				kv.Value.AfterRollback();
			}

			InternalClear();
			enlistment.Done();
		}
		#endregion

		internal Stream ReadDocument(string name)
		{
			// Enlistment is checked first, so the first call inside an active transaction already
			// takes the cached per-transaction path.
			this.CheckEnlistment();

			SqlDocumentEntry value;
			if (!this.m_enlisted)
			{
				// Outside a transaction, each read builds a new, uncached entry on the shared
				// connection.
				value = new SqlDocumentEntry(name, false, this.m_sqlConnection);
				return value.GetStream();
			}
			if (!this.m_documents.TryGetValue(name, out value))
			{
				// Inside a transaction, one entry per name is kept until commit or rollback clears
				// the map.
				value = new SqlDocumentEntry(name, true, this.m_sqlConnection);
				this.m_documents.Add(name, value);
			}
			return value.GetStream();
		}
		internal void WriteDocument(string name, Stream stream)
		{
			this.CheckEnlistment();

			SqlDocumentEntry value;
			if (!this.m_enlisted)
			{
				value = new SqlDocumentEntry(name, false, this.m_sqlConnection);
				value.SetStream(stream);
				return;
			}
			if (!this.m_documents.TryGetValue(name, out value))
			{
				value = new SqlDocumentEntry(name, true, this.m_sqlConnection);
				this.m_documents.Add(name, value);
			}
			value.SetStream(stream);
		}

		/// <summary>
		/// Derived classes must implement this method to do actions related to stopping transation operation (with commit or rollback).
		/// </summary>
		protected override void Closed()
		{
			if (m_sqlConnection != null)
			{
				m_sqlConnection.Close();
				// Setting the field to null makes repeated calls to Closed do nothing.
				m_sqlConnection = null;
			}
		}
		private void InternalClear()
		{
			this.m_documents.Clear();
			this.m_enlisted = false;
		}
		private void CheckEnlistment()
		{
			if (!this.m_enlisted)
			{
				// Only an Active ambient transaction is joined, and at most once until
				// InternalClear resets the flag.
				if (System.Transactions.Transaction.Current != null && System.Transactions.Transaction.Current.TransactionInformation.Status == TransactionStatus.Active)
				{
					System.Transactions.Transaction.Current.EnlistVolatile(this, EnlistmentOptions.None);
					this.m_enlisted = true;
				}
			}
		}
	}
}
