using UnityEngine;
using System.Collections;
using Boomlagoon.JSON;

namespace Alnero {
	/// <summary>
	/// Request wraps a WWW object in such way that it hides all web errors
	/// and always contains result as a JSONObject
	/// </summary>
	internal class WWWRequest : IRequest<JSONObject> {
		/// <summary>
		/// Gets the error of this request, or null if there is none.
		/// </summary>
		public string Error {
			get {
				// Null while the request is unfinished or when WWW reports no error.
				if (www == null || !www.isDone || www.error == null || www.error == "")
					return null;
				// Try reading HTTP status header
				if (www.responseHeaders != null) {
					try {
						string status = www.responseHeaders ["X-STATUS"];
						if (status != null)
							return status;
					} catch(System.Collections.Generic.KeyNotFoundException) {
					}
				}
				Debug.LogWarning(www.url + ": " + www.error);
				return www.error;
			}
		}

		public JSONObject Result {
			get {
				// Null whenever an error is present, even if the server sent a body.
				if (www == null || !www.isDone || !string.IsNullOrEmpty(www.error))
					return null;
				return WebData.DictFromBytes(www.bytes);
			}
		}

		public bool isDone {
			get {
				return markedAsDone;
			}
		}
		
		public RequestStatus Status {
			get {
				return status;
			}
		}

		public object Current {
			get {
				return actions.Current;
			}
		}

		public bool MoveNext() {
			bool isOperationRunning = actions.MoveNext();
		
			// Done as soon as the wrapped actions stop, not when the WWW finishes.
			markedAsDone = !isOperationRunning;

			// When underlying enumerator stops, it has returned either
			// WWW sub-operation or a request status code
			if (actions.Current is RequestStatus) {
				status = (RequestStatus)actions.Current;
			}
			else if (actions.Current is WWW) {
				www = actions.Current as WWW;
			}

			// If the request hasn't set status at all,
			// determine the status from WWW error
			if (markedAsDone && status == RequestStatus.STATUS_OK) {
				status = StatusFromWebError();
			}

			return isOperationRunning;
		}

		public void Reset() {
			// Not implemented.
		}

		/// <summary>
		/// Matches on the error's prefix, e.g. "404 Not Found" gives FAIL_NOT_FOUND.
		/// </summary>
		private RequestStatus StatusFromWebError() {
			string error = Error;
			if (string.IsNullOrEmpty(error))
				return RequestStatus.STATUS_OK;

			// See http://docs.djangoproject.com/en/dev/ref/request-response/#httpresponse-subclasses
			// Redirect can't be handled.
			if (error.StartsWith("200"))
				return RequestStatus.STATUS_OK;
			if (error.StartsWith("400"))
				return RequestStatus.FAIL_BAD;
			if (error.StartsWith("401"))
				return RequestStatus.FAIL_AUTH;
			if (error.StartsWith("403"))
				return RequestStatus.FAIL_FORBIDDEN;
			if (error.StartsWith("404"))
				return RequestStatus.FAIL_NOT_FOUND;
			if (error.StartsWith("409"))
				return RequestStatus.FAIL_CONFLICT;
			// Various 5xx errors aren't handled at all.
			// Unknown error for WWW timeouts and redirect
			return RequestStatus.FAIL_UNKNOWN;
		}

		private WWW www;
		private IEnumerator actions;

		// NOTE: Can't name it 'isDone' because isDone might be explicitly
		// defined in the underlying IEnumerator.
		private bool markedAsDone;

		private RequestStatus status;

		public WWWRequest(IEnumerator requestActions) {
			actions = requestActions;
		}
	}

	/// <summary>
	/// Failed requests are immediate and produce a null result.
	/// </summary>
	class FailedRequest : IRequest<JSONObject> {
		private RequestStatus status;
		private string reason;

		public FailedRequest(RequestStatus statuscode, string why) {
			status = statuscode;
			reason = why;
		}

		public string Error {
			get { return reason; }
		}

		public JSONObject Result {
			get { return null; }
		}

		public bool isDone {
			get { return true; }
		}

		public RequestStatus Status {
			get { return status; }
		}

		public System.Object Current {
			get { return null; }
		}

		public bool MoveNext() {
			return false;
		}

		public void Reset() {
			// Not implemented.
		}
	}
}
