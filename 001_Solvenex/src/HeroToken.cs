namespace Solvenex
{    
    public class HeroToken : EntityToken
    {        
        public string unique_id
        {
            
            // Reads slot 2 of the data array as a string, so a non-string there throws on the
            // cast.
            get{ return (string)this.data[2]; }
            set{ this.data[2] = value;}
        }        
        public HeroToken() 
        {  
            // Default id is the string "-1" in slot 2.
            this.data = new object[3]{0,-1,"-1"};
        }

        public HeroToken(object[] data)
        {
            // No length check, so unique_id fails on arrays shorter than three.
            this.data = data;
        }
    }
}
