/*
 * Pairs an alarm rule with a DataChange state as a read-only entry; the rule must not be null,
 * while the state is stored as given without any check.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AlarmRules;
using Zenlelio.WELVIREL.PiWeb.Common.Util;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.AlarmRules.Service
{
    public class AlarmRuleEntry
    {
        #region Constructors
        public AlarmRuleEntry( AlarmRule alarmRule, DataChange state )
        {
            AlarmRule = alarmRule ?? throw new ArgumentNullException( nameof( alarmRule ) );
            State = state;
        }

        #endregion
    #region Properties

        public AlarmRule AlarmRule { get; }

        public DataChange State { get; }

        #endregion
    }
}
