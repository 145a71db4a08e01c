/*
 * Wraps an object array as a token whose slot 0 holds a sync seed and slot 1 a view id, both
 * stored as boxed ints.
 */
namespace Solvenex
{
    public class EntityToken
    {
        public object[] data { get; set; }

        public int sync_seed
        {
            get
            {
                return (int)data[0];
            }
            set
            {
                data[0] = value;
            }
        }

        public int sync_view_id 
        {
            get
            {
                return (int)data[1];
            }
            set
            {
                data[1] = value;
            }
        }

        /// <summary>
        /// The defaults are seed 0 and view id -1.
        /// </summary>
        public EntityToken()
        {
            data = new object[2];
            data[0] = 0;
            data[1] = -1;
        }

        /// <summary>
        /// Keeps the caller's array itself, so the setters write into it. The properties need at
        /// least two slots holding boxed ints, or the indexing and casts throw.
        /// </summary>
        public EntityToken(object[] data)
        {
            this.data = data;
        }
    }
}
