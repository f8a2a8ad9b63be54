using System;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.AlarmRuleDefinitions;
using Zenlelio.WELVIREL.PiWeb.Common.Util;

namespace Zenlelio.WELVIREL.PiWeb.NotificationsBase.Application.AlarmRuleDefinitions.Service
{
    /// <summary>
    /// Pairs an alarm rule definition with its change state; the definition is never null, while
    /// the state is stored as given.
    /// </summary>
    public class AlarmRuleDefinitionEntry
    {
        #region Constructors
        public AlarmRuleDefinitionEntry( AlarmRuleDefinition rule, DataChange state )
        {
            Rule = rule ?? throw new ArgumentNullException( nameof( rule ) );
            State = state;
        }

        #endregion
        #region Properties

        public AlarmRuleDefinition Rule { get; }

        public DataChange State { get; }

        #endregion
    }
}
