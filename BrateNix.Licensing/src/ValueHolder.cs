public partial class ValueHolder : EquatableBase
{
    public override bool Equals(object info)
    {
        if (ReferenceEquals(this, info))
        {
            return true;
        }

        ValueHolder other = info as ValueHolder;
        // A null argument or an object of another type makes the cast yield null, so both cases
        // return false.
        if (other == null)
        {
            return false;
        }

        return IsEqualTo(other);
    }

    protected bool IsEqualTo(ValueHolder other)
    {
        if (Value.Equals(other.Value))
        {
            // Equal values are not enough, because the base class's own equality must also agree.
            return base.Equals(other);
        }
        return false;
    }

    public override int GetHashCode()
    {
        // Both hashes are combined, just as IsEqualTo checks both parts.
        return Value.GetHashCode() ^ base.GetHashCode();
    }
}
