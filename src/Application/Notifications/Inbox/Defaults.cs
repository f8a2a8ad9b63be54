using System;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.Notifications.Inbox {
  /// <summary>
  ///   Provides default values for the notification inbox, inbox index, and inbox builder.
  /// </summary>
  public static class Defaults {
    /// <summary>
    ///   Provides the default date to sort all notifications by.
    /// </summary>
    /// <remarks>
    ///   The previous default was <see cref="DateTimeOffset.Now" />, but this caused a lot of unnecessary re-evaluations of the notification index,
    ///   even if the actual date has not changed. By using a static default we instead only update the index once per day.
    ///   This should still be sufficient for nearly all use-cases, as most notifications specify their exact date to sort by on their own.
    /// </remarks>
    public static DateTimeOffset DefaultReferenceDate = new DateTimeOffset(1985, 12, 20, 0, 0, 0, TimeSpan.FromSeconds(0));
  }
}
