/*
 * Lets script in a hosted web page send JSON requests. Request answers them at once, and
 * RequestAsync runs them on a BackgroundWorker. Both paths deserialize into T and call OnRequest.
 * The async path carries the answer back in Tag and passes it to OnResponseCallback, and failures
 * go to ExceptionHandling.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace AppFramework.Web
{
	public class RequestParam
	{
		public string  RequestName   { get; set; }
		public string  CallBack { get; set; }
		/// <summary>
		/// RequestAsync overwrites this with the string returned by OnRequest.
		/// </summary>
		public Object Tag { get; set; }
	}

	[ComVisible( true )]
	public abstract class ScriptForWebview<T> where T : RequestParam
	{
		/// <summary>
		/// JS Request
		/// </summary>
		public string Request( string requestJson )
		{
			try
			{
				T requestData = JsonConvert.DeserializeObject<T>( requestJson );
				return OnRequest( requestData );
			}
			catch ( Exception e )
			{
				ExceptionHandling( e );
			}

			// Reached only after a failure, so the script receives null.
			return null;
		}


		public void RequestAsync( string requestJson )
		{
			try
			{
				T requestData = JsonConvert.DeserializeObject<T>( requestJson );
				// The default creates a new worker for each call, so one request does not wait for
				// another.
				var worker = GetBackgroundWorker();
				worker.RunWorkerAsync( requestData );
			}
			catch ( Exception e )
			{
				ExceptionHandling( e );
			}
		}

		protected virtual BackgroundWorker GetBackgroundWorker()
		{
			var worker = new BackgroundWorker();
			worker.DoWork += WorkerOnDoWork;
			worker.RunWorkerCompleted += WorkerOnRunWorkerCompleted;
			worker.WorkerSupportsCancellation = true;

			return worker;
		}

		private void WorkerOnDoWork( object sender, DoWorkEventArgs e )
		{
			T requestData = (T)e.Argument;
			// A JSON body of "null" deserializes to null, which leaves nothing to request or deliver.
			if ( requestData == null )
				return;
			var callBackData = OnRequest( requestData );

			requestData.Tag = callBackData;
			e.Result        = requestData;
		}

		private void WorkerOnRunWorkerCompleted( object sender, RunWorkerCompletedEventArgs e )
		{
			// Exceptions thrown by OnRequest on the worker arrive here as e.Error, not in the
			// catch of RequestAsync.
			if ( e.Error != null )
			{
				ExceptionHandling( e.Error );
				return;
			}

			T requestData = (T)e.Result;
			if ( requestData != null )
				OnResponseCallback( requestData );
		}

		protected abstract string OnRequest( T requestData );

		/// <summary>
		/// 메인 쓰레드에서 실행됨
		/// </summary>
		protected abstract void OnResponseCallback( T data );

		protected abstract void ExceptionHandling( Exception e );
	}
}
