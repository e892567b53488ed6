/*
 * Reads or writes one 48-byte phone number slot in the logger, chosen by Index. The index goes
 * into byte 4 of both the read and the set frame, and on a set the number bytes follow it.
 */
using System;

namespace DalleRex.PrimeLogComms
{
    public  class CmdPhoneNum:Command
    {
        const int m_intCmdPhoneNumberMax = 48;
        /// <summary>
        /// Callers edit the number through PhoneNumber, which hands out this same array.
        /// </summary>
        byte[] m_bytPhoneNumber = new byte[m_intCmdPhoneNumberMax];

	 int phoneIndex = 0;

        public byte[] PhoneNumber
        {
            get { return m_bytPhoneNumber; }
        }

        public int Index
        { 
            get { return phoneIndex; }
            set { phoneIndex = value; }
        }
        

        public CmdPhoneNum()
            : base(CommandByte.Read_Phone_Numbers, CommandByte.Set_Phone_Numbers)
        {
            Init();
            for(int i = 0; i < m_intCmdPhoneNumberMax; ++i)
            {
                this.m_bytPhoneNumber[i] = 0;
            }
        }
        /// <summary>
        /// Copies the given bytes from the start and leaves the remaining slots zero. More than 48
        /// bytes throws IndexOutOfRangeException.
        /// </summary>
        public CmdPhoneNum(byte[] a_bytPhoneNum)
            : base(CommandByte.Read_Phone_Numbers, CommandByte.Set_Phone_Numbers)
        {
            Init();
            for(int i = 0; i < a_bytPhoneNum.Length; ++i)
            {
                this.m_bytPhoneNumber[i] = a_bytPhoneNum[i];
            }
        }
        void Init()
        {
            readcommandLength = 4;
        }
        internal override byte[] ReadCommand(CmdAddress commandAdd)
        {
            SetByte(4, (byte)phoneIndex);
            return base.ReadCommand(commandAdd);
        }
        public override RxTx.LoggerResponse Decode(byte[] receivebuffer, bool blnRead)
        {
			RxTx.LoggerResponse resp = base.Decode(receivebuffer, blnRead);
            if (resp == RxTx.LoggerResponse.SER_GOOD_REPLY & blnRead)
            {
                // Always copies the full 48 bytes from offset 4, so the reply must be at least 52
                // bytes long.
                Array.Copy(receivebuffer, 4, m_bytPhoneNumber, 0, m_bytPhoneNumber.Length);
            }
            return (resp);
        }
        internal override byte[] SetCommand(CmdAddress commandAdd)
        {
            int i = 4;

            SetByte(i++, (byte)phoneIndex);
            CopyTo(m_bytPhoneNumber,i);
            
            // The index byte is at 4 and the number starts at 5, so the length is 5 + 48 = 53.
            setcommandLength = i + m_bytPhoneNumber.Length;
            return base.SetCommand(commandAdd);
        }
    }
}
