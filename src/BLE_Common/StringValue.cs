/*
 * Pairs display text with an optional data object, both fixed at construction; the one-argument
 * constructor leaves Data null.
 */
namespace BLE_Common
{
    class StringValue
    {
        public string Text { get; private set; }
        public object Data { get; private set; }
        public StringValue(string val)
        {
            Text = val;
        }
        public StringValue(string val, object data)
        {
            Text = val;
            Data = data;
        }
    }
}
