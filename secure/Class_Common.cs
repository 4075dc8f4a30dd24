using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Principal;


namespace secure
{
    public class Class_Common
    {
        /* 
         *member variables and objects of the class Class_Common
         */
        
        //constants            
        private const int KEY_LENGTH = 32;
        private const int IV_LENGTH = 16;
        
        //files to be used with full path
        private const string USERS_FILE = "users.txt";
        private const string SECURE_FILE = "secure.txt";
        private const string LOCATION = "permissions";
        
        private byte[] key;
        private byte[] iv;
        private SymmetricAlgorithm alg;
        private ICryptoTransform transform;

        /* member variables end*/

        public Class_Common()
        {
            //initializing arrays
            key = new byte[KEY_LENGTH];
            iv = new byte[IV_LENGTH];
            // Four passes fill 8 key bytes and 4 IV bytes each: 32 bytes make a 256-bit key, and
            // 16 bytes match Rijndael's default 128-bit block.
            for (int i = 0; i < 4; ++i)
            {
                key[(8 * i) + 0] = 0x01;
                key[(8 * i) + 1] = 0x02;
                key[(8 * i) + 2] = 0x03;
                key[(8 * i) + 3] = 0x04;
                key[(8 * i) + 4] = 0x05;
                key[(8 * i) + 5] = 0x06;
                key[(8 * i) + 6] = 0x07;
                key[(8 * i) + 7] = 0x08;
                iv[(i * 4) + 0] = 0x01;
                iv[(i * 4) + 1] = 0x02;
                iv[(i * 4) + 2] = 0x03;
                iv[(i * 4) + 3] = 0x04;
            }//end of for

            //create symmetric key
            alg = new RijndaelManaged();
            alg.Key = key;
            alg.IV = iv;

            //setting padding mode
            alg.Padding = PaddingMode.Zeros;
            
        }//end of Class_Common constructor

        /// <summary>
        /// file_name is a folder. users.txt is read from it, and secure.txt is written beside it,
        /// replacing any earlier copy.
        /// </summary>
        public void encrypt(string file_name)
        {
            FileStream fi = null, f_out = null;
            CryptoStream crypto_out = null;
            try
            {
                //open users file for reading   
                fi = File.Open(Path.Combine(file_name, USERS_FILE), 
                    FileMode.Open, FileAccess.Read);
                //open file where output will be written
                f_out = File.Open(Path.Combine(file_name, SECURE_FILE), 
                    FileMode.Create, FileAccess.Write);
                

                //create encryptor
                transform = alg.CreateEncryptor();
                crypto_out = new CryptoStream(f_out, transform,CryptoStreamMode.Write);
                BinaryReader bread = new BinaryReader(fi);

                // With zero padding, the last block is filled out with zero bytes, so secure.txt
                // is always a multiple of 16 bytes long.
                crypto_out.Write(bread.ReadBytes((int)fi.Length), 0, (int)fi.Length);
                crypto_out.FlushFinalBlock();


            }//end of try
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                //cleaning variables
                Array.Clear(key, 0, key.Length);
                Array.Clear(iv, 0, iv.Length);

                //closing files
                if(fi !=null)
                    fi.Close();
                //the crypto stream writes through to f_out, so it is closed first
                if(crypto_out!=null)
                    crypto_out.Close();
                if(f_out !=null)
                    f_out.Close();

            }//end of finally


        }//end of encrypt method

        public bool check_authorization(ref string identity, string folder_location)
        {
            bool bRes = false;
            FileStream f_in = null;
            CryptoStream crypto_in = null;

            try
            {
                // This path adds a permissions subfolder under folder_location, unlike encrypt,
                // which writes straight into its folder.
                f_in = File.Open(Path.Combine(folder_location, LOCATION, SECURE_FILE), FileMode.Open, FileAccess.Read);
                transform = alg.CreateDecryptor();
                crypto_in = new CryptoStream(f_in, transform, CryptoStreamMode.Read);

                StreamReader sread = new StreamReader(crypto_in);
                string s, s1;
                //get current credentials
                WindowsIdentity id = WindowsIdentity.GetCurrent();
                // identity is set only after the file opens. When the file is missing, the
                // caller's string stays as it was and false is returned.
                identity = id.Name.ToString();

                //skip the first line of the file
                if ((s = sread.ReadLine()) != null)
                {
                    // A match needs a whole line equal to the Windows account name, ignoring case
                    // under the current culture.
                    while ((s = sread.ReadLine()) != null)
                    {
                        s1 = s;
                        if (s1.Equals(identity, StringComparison.CurrentCultureIgnoreCase))
                        {
                            bRes = true;
                            break;
                        }//end of if equals
                       
                    }//end of while
                }
            }//end of try
            catch (Exception)
            {
            }
            finally
            {
                //clean up
                Array.Clear(key, 0, key.Length);
                Array.Clear(iv, 0, iv.Length);
                
                if(crypto_in !=null)
                    crypto_in.Close();
                if(f_in !=null)
                    f_in.Close();

            }//end of finally

            return bRes;
        }//end of check_authorization
    }
}
