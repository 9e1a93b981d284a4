/*
 * Holds one pending request id; Take atomically returns it and resets it to 0, so each request is
 * read once.
 */
using System.Threading;

namespace ObvaTix.Revit.Masses {
    internal class ExternalRequest {
        private int m_Request;

		public ExternalRequestId Take() {
			return (ExternalRequestId)Interlocked.Exchange(ref m_Request, 0);
		}

		public void Make(ExternalRequestId request) {
			Interlocked.Exchange(ref m_Request, (int)request);
		}

		public ExternalRequest() {
			m_Request = 0;
		}
	}
}
