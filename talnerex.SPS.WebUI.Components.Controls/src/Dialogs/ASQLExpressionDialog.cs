/*
 * ResInfo records an outcome as an error flag, its exception and a main-object flag, and
 * round-trips all three through custom serialization; ASQLExpressionShortLoader overrides only
 * Length.
 */
using System;


using talnerex.SPS.Utility.SessionManager;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs
{
	[Serializable]
	public class ResInfo : System.Runtime.Serialization.ISerializable
	{
		#region private fields
		private bool _isError;
		private Exception _exception;
		private bool _isMainObject;
		#endregion


		public ResInfo(Exception exception)
		{
			// IsError becomes true only when an exception is given; null leaves it false.
			if (exception != null) _isError = true;
			_exception = exception;
		}
		/// <summary>
		/// Reads the same three keys GetObjectData writes, so renaming a key on one side alone
		/// breaks deserialization.
		/// </summary>
		protected ResInfo(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			this.IsError = info.GetBoolean("IsError");
			this.Exception = info.GetValue("Exception", typeof(System.Exception)) as System.Exception;
			this.IsMainObject = info.GetBoolean("IsMainObject");
		}

		#region ISerializable
		[System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
		public virtual void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			info.AddValue("IsError", this.IsError);
			info.AddValue("Exception", this.Exception);
			info.AddValue("IsMainObject", this.IsMainObject);
		}
		#endregion


		/// <summary>
		/// Leaves IsError false and Exception null.
		/// </summary>
		public ResInfo(bool isMainObject)
		{
			_isMainObject = isMainObject;
		}
		public bool IsError
		{
			get { return _isError; }
			set { _isError = value; }
		}
		public Exception Exception
		{
			get { return _exception; }
			set { _exception = value; }
		}
		public bool IsMainObject
		{
			get { return _isMainObject; }
			set { _isMainObject = value; }
		}
	}
	internal class ASQLExpressionShortLoader : ASQLExpressionLoader
	{
		public ASQLExpressionShortLoader(string classID, ASQLItem asqlItem) : base(classID, asqlItem) { }
		/// <summary>
		/// Length is the Count of _asqlItem rather than the base class's value.
		/// </summary>
		public override int Length { get { return _asqlItem.Count; } }
	}
}
