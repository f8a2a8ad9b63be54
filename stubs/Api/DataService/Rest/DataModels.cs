// Stand-in replacement for the inspection plan entity, measurement, attribute selection and
// measurement search models of the outside data service client library.
using System;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	/// <summary>A part or characteristic as the service sends it.</summary>
	public abstract class InspectionPlanBase
	{
		public Guid Uuid { get; set; }
		public PathInformation Path { get; set; }
		public Attribute[] Attributes { get; set; } = new Attribute[0];
	}

	public sealed class InspectionPlanPart : InspectionPlanBase
	{
	}

	public sealed class InspectionPlanCharacteristic : InspectionPlanBase
	{
	}

	public enum AllAttributeSelection
	{
		None,
		All
	}

	/// <summary>Which attributes of the entities a request returns.</summary>
	public sealed class AttributeSelector
	{
		public AttributeSelector( AllAttributeSelection allAttributes )
		{
			AllAttributes = allAttributes;
		}

		public AllAttributeSelection AllAttributes { get; }
	}

	/// <summary>The measured value of one characteristic with its value attributes.</summary>
	public sealed class DataValue
	{
		public double? MeasuredValue { get; set; }
		public Attribute[] Attributes { get; set; } = new Attribute[0];
	}

	public sealed class DataCharacteristic
	{
		public Guid Uuid { get; set; }
		public DataValue Value { get; set; } = new DataValue();
	}

	/// <summary>A measurement of a part with its attributes and the values of its characteristics.</summary>
	public sealed class DataMeasurement
	{
		public Guid Uuid { get; set; }
		public Guid PartUuid { get; set; }
		public DateTimeOffset Created { get; set; }
		public DateTimeOffset LastModified { get; set; }
		public Attribute[] Attributes { get; set; } = new Attribute[0];
		public DataCharacteristic[] Characteristics { get; set; } = new DataCharacteristic[0];
	}

	/// <summary>A condition of a measurement search.</summary>
	public abstract class GenericSearchCondition
	{
	}

	/// <summary>Holds when all its conditions hold (so always, when it has none).</summary>
	public sealed class GenericSearchAnd : GenericSearchCondition
	{
		public GenericSearchAnd( GenericSearchCondition[] conditions )
		{
			Conditions = conditions?.ToArray() ?? throw new ArgumentNullException( nameof( conditions ) );
		}

		public GenericSearchCondition[] Conditions { get; }
	}

	/// <summary>Compares a measurement attribute with a value given as invariant text (dates in round-trip format).</summary>
	public sealed class GenericSearchAttributeCondition : GenericSearchCondition
	{
		public ushort Attribute { get; set; }
		public Operation Operation { get; set; }
		public string Value { get; set; }
	}

	public enum OrderDirection
	{
		Ascending,
		Descending
	}

	/// <summary>Orders results by an attribute of the given entity.</summary>
	public sealed class Order
	{
		public Order( ushort attribute, OrderDirection direction, Entity entity )
		{
			Attribute = attribute;
			Direction = direction;
			Entity = entity;
		}

		public ushort Attribute { get; }
		public OrderDirection Direction { get; }
		public Entity Entity { get; }
	}

	/// <summary>
	/// Selects measurements: by uuid, by part, by a search condition on their attributes; cuts their
	/// values to some characteristics, orders them and limits their number (a negative limit: all).
	/// </summary>
	public sealed class MeasurementValueFilterAttributes
	{
		public Guid[] MeasurementUuids { get; set; }
		public Guid[] PartUuids { get; set; }
		public Guid[] CharacteristicsUuidList { get; set; }
		public GenericSearchCondition SearchCondition { get; set; }
		public Order[] OrderBy { get; set; }
		public int LimitResult { get; set; } = -1;
	}
}
