using System.Collections;

namespace Alnero {
	/// <summary>
	/// A web request run as a coroutine; Result and Status are read once it is done.
	/// </summary>
	public interface IRequest<T> : IEnumerator {
		string Error { get; }
		T Result { get; }
		RequestStatus Status { get; }
		bool isDone { get; }
	}
}
