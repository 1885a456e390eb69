namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// Various types of notification we supply.
	/// </summary>
	public enum LocalNotificationType
	{
		/// <summary>
		/// Unknown type of notification
		/// </summary>
		Unknown = 0,
		/// <summary>
		/// A constant message we insert inside all notifications.
		/// </summary>
		Constant = 1,
		/// <summary>
		/// A message related to key full recharge.
		/// </summary>
		KeyRecharge = 2,
		/// <summary>
		/// A message related to job full recharge.
		/// </summary>
		JobRecharge = 3,
	}
}
