/// <summary>
/// Pairs an integer key with a string value. The only constructor is private, so code outside the
/// class cannot create instances, while both properties can be reassigned freely.
/// </summary>
public class KeyValue 
{
	
    private         string          m_value;
    private         int             m_key;

    private KeyValue(int key, string value)
    {
        m_key = key;
        m_value = value;
    }

    public string Value
    {
        get { return m_value; }
        set { m_value = value;  }
    }
    
    public int Key
    {
        get { return m_key; }
        set { m_key = value; }
    }

}
