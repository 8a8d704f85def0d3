/// <summary>
/// Holds four identifier strings for a signer, and Compare reports whether another instance matches
/// on all four.
/// </summary>
public class M4DSignVerificationDto
{
    public string INNLE
    {
        get;
        set;
    }
    public string INNIE
    {
        get;
        set;
    }
    public string SNILS
    {
        get;
        set;
    }
    public string OGRN
    {
        get;
        set;
    }

    /// <summary>
    /// Uses ordinal string equality, so two null values in a field count as equal; a null argument
    /// throws NullReferenceException.
    /// </summary>
    public bool Compare(M4DSignVerificationDto o)
    {
        return this.INNIE == o.INNIE && this.INNLE == o.INNLE&&this.SNILS==o.SNILS
            &&this.OGRN==o.OGRN;
    }
}
