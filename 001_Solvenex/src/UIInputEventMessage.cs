/*
 * Two message types flatten their fields into an object array and read them back by position, so
 * each Serialize and Deserialize pair must use the same order. Deserialize goes through Convert,
 * so a number that comes back as another numeric type still loads. A null string field comes back
 * as an empty string, and an array shorter than expected throws.
 */
namespace Solvenex
{
public class UIInputEventMessage
{

    public int input_key;
    public int selected_index;
    public string unique_id;
    public string receiver_name;

    public UIInputEventMessage()
    { }


    public UIInputEventMessage(string receiver_name, int input_key, int selected_index, string unique_id)
    {
        this.receiver_name = receiver_name;
        this.input_key = input_key;
        this.selected_index = selected_index;
        this.unique_id = unique_id;
    }

    /// <summary>
    /// The order is input_key, selected_index, unique_id, receiver_name, and Deserialize reads
    /// indexes 0 to 3 in that same order.
    /// </summary>
    public object Serialize()
    {
        return new object[] { input_key, selected_index, unique_id, receiver_name };
    }

    public void Deserialize(object data)
    {
        var ds = (object[])data;
        input_key = System.Convert.ToInt32(ds[0]);
        selected_index = System.Convert.ToInt32(ds[1]);
        unique_id = System.Convert.ToString(ds[2]);
        receiver_name = System.Convert.ToString(ds[3]);
    }

}

public class UICallMethodEventMessage
{

    public int int_para;
    public int int_para_1;
    public bool bool_para;
    public string string_para;
    public string receiver_name;
    public string method_name;

    public UICallMethodEventMessage()
    { }


    public UICallMethodEventMessage(string receiver_name, string method_name, int int_para, int int_para_1, bool bool_para, string string_para)
    {
        this.receiver_name = receiver_name;
        this.method_name = method_name;
        this.int_para = int_para;
        this.int_para_1 = int_para_1;
        this.bool_para = bool_para;
        this.string_para = string_para;
    }

    /// <summary>
    /// Six slots in this order: int_para, int_para_1, bool_para, string_para, receiver_name,
    /// method_name. Deserialize reads them back from indexes 0 to 5.
    /// </summary>
    public object Serialize()
    {
        return new object[] { int_para, int_para_1, bool_para, string_para, receiver_name, method_name };
    }

    public void Deserialize(object data)
    {
        var ds = (object[])data;
        int_para = System.Convert.ToInt32(ds[0]);
        int_para_1 = System.Convert.ToInt32(ds[1]);
        bool_para = System.Convert.ToBoolean(ds[2]);
        string_para = System.Convert.ToString(ds[3]);
        receiver_name = System.Convert.ToString(ds[4]);
        method_name = System.Convert.ToString(ds[5]);
    }

}
}
