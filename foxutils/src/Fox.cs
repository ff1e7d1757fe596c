/*
 * Drives a USB device through a request and reply command protocol. Each command method puts a
 * one-byte command code and its arguments into the shared 64-byte buffer pBuf_, calls
 * FlushBuffers, writes the frame and, only if the whole frame went out with status 0, waits in
 * WaitRx for the reply and reads it into pBuf_ or into a caller buffer. Two-byte results are built
 * high byte first. Failures are raised as ApplicationException, with a GetStatus text for a
 * nonzero driver status or USBNERROR for a short byte count. pBuf_, nBytes1_ and nBytes2_ are
 * shared by the command methods, so one call must finish before the next begins, and Reset closes
 * and disposes the device.
 */
using System;

namespace foxutils
{
  public class Fox
  {
    /// <summary>
    /// Used when the driver returns status 0 but a write or read moved a different number of bytes
    /// than the frame needs, for example one byte out of a two-byte command.
    /// </summary>
    private const String USBNERROR = "There was an error writing the USB port";
    /// <summary>
    /// One scratch buffer for outgoing frames and most replies, so its 64 bytes bound every frame.
    /// A reply read into it overwrites the command bytes, which is why methods read their result
    /// from pBuf_[0] after the read.
    /// </summary>
    private Byte[] pBuf_;
    /// <summary>
    /// nBytes1_ counts bytes sent by the last Write and nBytes2_ bytes returned by the last Read.
    /// Both are zeroed before writing, so a skipped read leaves nBytes2_ at 0 and fails the count
    /// check.
    /// </summary>
    private UInt32 nBytes1_, nBytes2_;
    private UsbXDevice usbxDevice_;
    /// <summary>
    /// The ref only lets the caller pass its variable; the constructor stores the reference and
    /// never assigns back to it.
    /// </summary>
    public Fox(ref UsbXDevice usbxDevice)
    {
      usbxDevice_ = usbxDevice;
      pBuf_ = new Byte[64];
    }
    /// <summary>
    /// Maps a driver status code to a message. Codes 1 to 14 get a name appended, and any other
    /// code, 0 included, yields only the prefix. WaitRx reuses code 13 for its own timeout.
    /// </summary>
    private String GetStatus(Int32 status)
    {
      String s = "USB Operation failed with status: ";
      switch (status)
      {
        case 1: s += "Invalid Handle"; break;
        case 2: s += "Read Error"; break;
        case 3: s += "RX Queue Not Ready"; break;
        case 4: s += "Write Error"; break;
        case 5: s += "Reset Error"; break;
        case 6: s += "Invalid Parameter"; break;
        case 7: s += "Invalid Request Length"; break;
        case 8: s += "Device IO Failed"; break;
        case 9: s += "Invalid Baud Rate"; break;
        case 10: s += "Function Not Supported"; break;
        case 11: s += "Global Data Error"; break;
        case 12: s += "System Error Code"; break;
        case 13: s += "Read Timed Out"; break;
        case 14: s += "Write Timed Out"; break;
      }
      return s;
    }
    /// <summary>
    /// Polls the receive queue every 10 ms, up to 100 times, until at least n bytes are queued, so
    /// it gives up after about one second plus the call time. With n = 2 and two bytes arriving
    /// after 25 ms, the third poll sees them and the loop breaks. n = 0 returns after the first
    /// poll.
    /// </summary>
    public void WaitRx(UInt32 n)
    {
      UInt32 queuedBytes, queueStatus;
      Int32 i;
      for (i = 0; i < 100; i++)
      { // Check for 1000ms
        System.Threading.Thread.Sleep(10);
        usbxDevice_.CheckRXQueue(out queuedBytes, out queueStatus);
        if (queuedBytes >= n)
          break;
      }
      // i reaches 100 only when no poll broke out. A break on the last pass leaves i at 99, so
      // success on the final poll is not reported as a timeout.
      if (i == 100)
        throw new ApplicationException(GetStatus(13));
    }
    /// <summary>
    /// Returns the queued byte count at once, without waiting; the queue status is discarded.
    /// </summary>
    public UInt32 CheckRXQueue()
    {
      UInt32 queuedBytes, queueStatus;
      usbxDevice_.CheckRXQueue(out queuedBytes, out queueStatus);
      return queuedBytes;
    }
    /// <summary>
    /// Sends command and val as a two-byte frame and expects a one-byte reply, which is discarded
    /// and serves only as an acknowledgement. Most methods below repeat this write, wait, read and
    /// check sequence with other codes and lengths.
    /// </summary>
    public void SPIChipSelect(Byte val)
    {
      pBuf_[0] = 0x01;
      pBuf_[1] = val;
      // Every command calls FlushBuffers before its write; ReadLinkStatusNC is the only read path
      // that does not.
      usbxDevice_.FlushBuffers();
      Int32 status;
      nBytes1_ = nBytes2_ = 0;
      status = usbxDevice_.Write(pBuf_, 2, out nBytes1_);
      // The read is attempted only when the full frame was sent without error; otherwise nBytes2_
      // stays 0.
      if ((nBytes1_ == 2) && (status == 0))
      {
        WaitRx(1);
        status = usbxDevice_.Read(pBuf_, 1, out nBytes2_);
      }
      // Status is checked before counts, so a nonzero status from either Write or Read reports its
      // own text. Only when status is 0 does a short write or read fall through to the generic
      // message.
      if (status != 0)
        throw new ApplicationException(GetStatus(status));
      if ((nBytes1_ != 2) || (nBytes2_ != 1))
        throw new ApplicationException(USBNERROR);
    }
    /// <summary>
    /// Sends one byte b and returns the single reply byte, which sits in pBuf_[0] after the read
    /// overwrites the command code.
    /// </summary>
    public Byte SPIReadWrite(Byte b)
    {
      pBuf_[0] = 0x02;
      pBuf_[1] = b;
      Int32 status;
      usbxDevice_.FlushBuffers();
      nBytes1_ = nBytes2_ = 0;
      status = usbxDevice_.Write(pBuf_, 2, out nBytes1_);
      if ((nBytes1_ == 2) && (status == 0))
      {
        WaitRx(1);
        status = usbxDevice_.Read(pBuf_, 1, out nBytes2_);
      }
      if (status != 0)
        throw new ApplicationException(GetStatus(status));
      if ((nBytes1_ != 2) || (nBytes2_ != 1))
        throw new ApplicationException(USBNERROR);
      return pBuf_[0];
    }
    /// <summary>
    /// Same two-byte frame and discarded one-byte reply as SPIChipSelect, with a different command
    /// code.
    /// </summary>
    public void ChipEnable(Byte val)
    {
      pBuf_[0] = 0x03;
      pBuf_[1] = val;
      usbxDevice_.FlushBuffers();
      Int32 status;
      nBytes1_ = nBytes2_ = 0;
      status = usbxDevice_.Write(pBuf_, 2, out nBytes1_);
      if ((nBytes1_ == 2) && (status == 0))
      {
        WaitRx(1);
        status = usbxDevice_.Read(pBuf_, 1, out nBytes2_);
      }
      if (status != 0)
        throw new ApplicationException(GetStatus(status));
      if ((nBytes1_ != 2) || (nBytes2_ != 1))
        throw new ApplicationException(USBNERROR);
    }
    /// <summary>
    /// Expects two reply bytes and combines them high byte first: a reply of 0x01, 0x02 gives 0x100
    /// * 1 + 2 = 258.
    /// </summary>
    public UInt32 FirmwareVersion()
    {
      Int32 status;
      pBuf_[0] = 0x04;
      usbxDevice_.FlushBuffers();
      nBytes1_ = nBytes2_ = 0;
      status = usbxDevice_.Write(pBuf_, 1, out nBytes1_);
      if ((nBytes1_ == 1) && (status == 0))
      {
        WaitRx(2);
        status = usbxDevice_.Read(pBuf_, 2, out nBytes2_);
      }
      if (status != 0)
        throw new ApplicationException(GetStatus(status));
      if ((nBytes1_ != 1) || (nBytes2_ != 2))
        throw new ApplicationException(USBNERROR);
      return (UInt32)((0x100*pBuf_[0]) + pBuf_[1]);
    }
    /// <summary>
    /// One-byte request and a one-byte reply, which is returned as it arrives.
    /// </summary>
    public Byte ReadUSBID()
    {
      pBuf_[0] = 0x05;
      Int32 status;
      usbxDevice_.FlushBuffers();
      nBytes1_ = nBytes2_ = 0;
      status = usbxDevice_.Write(pBuf_, 1, out nBytes1_);
      if ((nBytes1_ == 1) && (status == 0))
      {
        WaitRx(1);
        status = usbxDevice_.Read(pBuf_, 1, out nBytes2_);
      }
      if (status != 0)
        throw new ApplicationException(GetStatus(status));
      if ((nBytes1_ != 1) || (nBytes2_ != 1))
        throw new ApplicationException(USBNERROR);
      return pBuf_[0];
    }
    /// <summary>
    /// Three-byte frame of command, nLed and val; the one-byte reply is discarded.
    /// </summary>
    public void WriteLED(Byte nLed, Byte val)
    {
      pBuf_[0] = 0x06;
      pBuf_[1] = nLed;
      pBuf_[2] = val;
      usbxDevice_.FlushBuffers();
      Int32 status;
      nBytes1_ = nBytes2_ = 0;
      status = usbxDevice_.Write(pBuf_, 3, out nBytes1_);
      if ((nBytes1_ == 3) && (status == 0))
      {
        WaitRx(1);
        status = usbxDevice_.Read(pBuf_, 1, out nBytes2_);
      }
      if (status != 0)
        throw new ApplicationException(GetStatus(status));
      if ((nBytes1_ != 3) || (nBytes2_ != 1))
        throw new ApplicationException(USBNERROR);
    }
    /// <summary>
    /// The frame is 34 bytes: command, block number n, then 32 bytes of flashBuf. If flashBuf holds
    /// fewer than 32 bytes, Array.Copy throws before anything is sent.
    /// </summary>
    public void WriteFlashBufferBlock(Byte n, Byte[] flashBuf)
    {
      // Remember that flashBuf is an array of bytes, exactly
      // 32 bytes long.
      pBuf_[0] = 0x07;
      pBuf_[1] = n;
      Array.Copy(flashBuf, 0, pBuf_, 2, 32);
      usbxDevice_.FlushBuffers();
      Int32 status;
      nBytes1_ = nBytes2_ = 0;
      status = usbxDevice_.Write(pBuf_, 34, out nBytes1_);
      if ((nBytes1_ == 34) && (status == 0))
      {
        WaitRx(1);
        status = usbxDevice_.Read(pBuf_, 1, out nBytes2_);
      }
      if (status != 0)
        throw new ApplicationException(GetStatus(status));
      if ((nBytes1_ != 34) || (nBytes2_ != 1))
        throw new ApplicationException(USBNERROR);
    }
    /// <summary>
    /// The 32-byte reply is read straight into the caller's flashBuf, which must hold at least 32
    /// bytes, and the read starts only once all 32 are queued.
    /// </summary>
    public void ReadFlashBufferBlock(Byte n, Byte[] flashBuf)
    {
      // Remember that flashBuf is an array of bytes, exactly
      // 32 bytes long.
      pBuf_[0] = 0x08;
      pBuf_[1] = n;
      usbxDevice_.FlushBuffers();
      Int32 status;
      nBytes1_ = nBytes2_ = 0;
      status = usbxDevice_.Write(pBuf_, 2, out nBytes1_);
      if ((nBytes1_ == 2) && (status == 0))
      {
        WaitRx(32);
        status = usbxDevice_.Read(flashBuf, 32, out nBytes2_);
      }
      if (status != 0)
        throw new ApplicationException(GetStatus(status));
      if ((nBytes1_ != 2) || (nBytes2_ != 32))
        throw new ApplicationException(USBNERROR);
    }
    /// <summary>
    /// Two-byte frame of command and addr, acknowledged by one discarded reply byte.
    /// </summary>
    public void WriteFlashPage(Byte addr)
    {
      pBuf_[0] = 0x09;
      pBuf_[1] = addr;
      usbxDevice_.FlushBuffers();
      Int32 status;
      nBytes1_ = nBytes2_ = 0;
      status = usbxDevice_.Write(pBuf_, 2, out nBytes1_);
      if ((nBytes1_ == 2) && (status == 0))
      {
        WaitRx(1);
        status = usbxDevice_.Read(pBuf_, 1, out nBytes2_);
      }
      if (status != 0)
        throw new ApplicationException(GetStatus(status));
      if ((nBytes1_ != 2) || (nBytes2_ != 1))
        throw new ApplicationException(USBNERROR);
    }
    /// <summary>
    /// Sends addr and receives only a one-byte acknowledgement, which is discarded; nothing is
    /// returned to the caller.
    /// </summary>
    public void ReadFlashPage(Byte addr)
    {
      pBuf_[0] = 0x0A;
      pBuf_[1] = addr;
      usbxDevice_.FlushBuffers();
      Int32 status;
      nBytes1_ = nBytes2_ = 0;
      status = usbxDevice_.Write(pBuf_, 2, out nBytes1_);
      if ((nBytes1_ == 2) && (status == 0))
      {
        WaitRx(1);
        status = usbxDevice_.Read(pBuf_, 1, out nBytes2_);
      }
      if (status != 0)
        throw new ApplicationException(GetStatus(status));
      if ((nBytes1_ != 2) || (nBytes2_ != 1))
        throw new ApplicationException(USBNERROR);
    }
    /// <summary>
    /// Sends a single command byte and waits for no reply. After a full write it closes and
    /// disposes the device, so any later command on this instance uses a disposed device. A failed
    /// write throws before Close, leaving the device open.
    /// </summary>
    public void Reset()
    {
      pBuf_[0] = 0x0B;
      usbxDevice_.FlushBuffers();
      Int32 status;
      nBytes1_ = 0;
      status = usbxDevice_.Write(pBuf_, 1, out nBytes1_);
      if (status != 0)
        throw new ApplicationException(GetStatus(status));
      if (nBytes1_ != 1)
        throw new ApplicationException(USBNERROR);
      usbxDevice_.Close();
      usbxDevice_.Dispose();
    }
    /// <summary>
    /// One-byte request, returning the single reply byte.
    /// </summary>
    public Byte ReadLockByte()
    {
      pBuf_[0] = 0x0C;
      usbxDevice_.FlushBuffers();
      Int32 status;
      nBytes1_ = nBytes2_ = 0;
      status = usbxDevice_.Write(pBuf_, 1, out nBytes1_);
      if ((nBytes1_ == 1) && (status == 0))
      {
        WaitRx(1);
        status = usbxDevice_.Read(pBuf_, 1, out nBytes2_);
      }
      if (status != 0)
        throw new ApplicationException(GetStatus(status));
      if ((nBytes1_ != 1) || (nBytes2_ != 1))
        throw new ApplicationException(USBNERROR);
      return pBuf_[0];
    }
    /// <summary>
    /// Passes straight through to the device; no frame is sent.
    /// </summary>
    public Int32 GetDeviceInt()
    {
      return usbxDevice_.GetDeviceInt();
    }
    public void SetDeviceInt(Int32 n)
    {
      usbxDevice_.SetDeviceInt(n);
    }
    /// <summary>
    /// Same two-byte frame and acknowledgement as SPIChipSelect, with its own command code.
    /// </summary>
    public void SPISelect(Byte val)
    {
      pBuf_[0] = 0x0D;
      pBuf_[1] = val;
      usbxDevice_.FlushBuffers();
      Int32 status;
      nBytes1_ = nBytes2_ = 0;
      status = usbxDevice_.Write(pBuf_, 2, out nBytes1_);
      if ((nBytes1_ == 2) && (status == 0))
      {
        WaitRx(1);
        status = usbxDevice_.Read(pBuf_, 1, out nBytes2_);
      }
      if (status != 0)
        throw new ApplicationException(GetStatus(status));
      if ((nBytes1_ != 2) || (nBytes2_ != 1))
        throw new ApplicationException(USBNERROR);
    }
    /// <summary>
    /// ch and cl go out in that order as bytes 1 and 2 of a three-byte frame.
    /// </summary>
    public void StartFrequencySweepTx(Byte ch, Byte cl)
    {
      pBuf_[0] = 0x0F;
      pBuf_[1] = ch;
      pBuf_[2] = cl;
      usbxDevice_.FlushBuffers();
      Int32 status;
      nBytes1_ = nBytes2_ = 0;
      status = usbxDevice_.Write(pBuf_, 3, out nBytes1_);
      if ((nBytes1_ == 3) && (status == 0))
      {
        WaitRx(1);
        status = usbxDevice_.Read(pBuf_, 1, out nBytes2_);
      }
      if (status != 0)
        throw new ApplicationException(GetStatus(status));
      if ((nBytes1_ != 3) || (nBytes2_ != 1))
        throw new ApplicationException(USBNERROR);
    }
    /// <summary>
    /// Same layout as StartFrequencySweepTx with a different command code.
    /// </summary>
    public void StartFrequencySweepRx(Byte ch, Byte cl)
    {
      pBuf_[0] = 0x10;
      pBuf_[1] = ch;
      pBuf_[2] = cl;
      usbxDevice_.FlushBuffers();
      Int32 status;
      nBytes1_ = nBytes2_ = 0;
      status = usbxDevice_.Write(pBuf_, 3, out nBytes1_);
      if ((nBytes1_ == 3) && (status == 0))
      {
        WaitRx(1);
        status = usbxDevice_.Read(pBuf_, 1, out nBytes2_);
      }
      if (status != 0)
        throw new ApplicationException(GetStatus(status));
      if ((nBytes1_ != 3) || (nBytes2_ != 1))
        throw new ApplicationException(USBNERROR);
    }
    /// <summary>
    /// One-byte command with a one-byte acknowledgement.
    /// </summary>
    public void StopFrequencySweep()
    {
      pBuf_[0] = 0x11;
      usbxDevice_.FlushBuffers();
      Int32 status;
      nBytes1_ = nBytes2_ = 0;
      status = usbxDevice_.Write(pBuf_, 1, out nBytes1_);
      if ((nBytes1_ == 1) && (status == 0))
      {
        WaitRx(1);
        status = usbxDevice_.Read(pBuf_, 1, out nBytes2_);
      }
      if (status != 0)
        throw new ApplicationException(GetStatus(status));
      if ((nBytes1_ != 1) || (nBytes2_ != 1))
        throw new ApplicationException(USBNERROR);
    }
    /// <summary>
    /// useButtons is encoded as 1 or 0 in byte 1, and n goes in byte 2.
    /// </summary>
    public void WriteTransmitControl(Boolean useButtons, Byte n)
    {
      pBuf_[0] = 0x12;
      if (useButtons) pBuf_[1] = 0x1;
      else pBuf_[1] = 0x0;
      pBuf_[2] = n;
      usbxDevice_.FlushBuffers();
      Int32 status;
      nBytes1_ = nBytes2_ = 0;
      status = usbxDevice_.Write(pBuf_, 3, out nBytes1_);
      if ((nBytes1_ == 3) && (status == 0))
      {
        WaitRx(1);
        status = usbxDevice_.Read(pBuf_, 1, out nBytes2_);
      }
      if (status != 0)
        throw new ApplicationException(GetStatus(status));
      if ((nBytes1_ != 3) || (nBytes2_ != 1))
        throw new ApplicationException(USBNERROR);
    }
    /// <summary>
    /// Reads two reply bytes. Any nonzero first byte sets useButtons to true, and the second
    /// becomes n. Both ref values are assigned only after every check passes, so on an exception
    /// the caller's variables keep their old values.
    /// </summary>
    public void ReadTransmitControl(ref Boolean useButtons, ref Byte n)
    {
      pBuf_[0] = 0x13;
      usbxDevice_.FlushBuffers();
      Int32 status;
      nBytes1_ = nBytes2_ = 0;
      status = usbxDevice_.Write(pBuf_, 1, out nBytes1_);
      if ((nBytes1_ == 1) && (status == 0))
      {
        WaitRx(2);
        status = usbxDevice_.Read(pBuf_, 2, out nBytes2_);
      }
      if (status != 0)
        throw new ApplicationException(GetStatus(status));
      if ((nBytes1_ != 1) || (nBytes2_ != 2))
        throw new ApplicationException(USBNERROR);
      if (pBuf_[0] != 0) useButtons = true;
      else useButtons = false;
      n = pBuf_[1];
    }
    /// <summary>
    /// Three-byte frame of command, n and t, with a discarded one-byte reply.
    /// </summary>
    public void WritePipeFrequencyAgility(Byte n, Byte t)
    {
      pBuf_[0] = 0x14;
      pBuf_[1] = n;
      pBuf_[2] = t;
      usbxDevice_.FlushBuffers();
      Int32 status;
      nBytes1_ = nBytes2_ = 0;
      status = usbxDevice_.Write(pBuf_, 3, out nBytes1_);
      if ((nBytes1_ == 3) && (status == 0))
      {
        WaitRx(1);
        status = usbxDevice_.Read(pBuf_, 1, out nBytes2_);
      }
      if (status != 0)
        throw new ApplicationException(GetStatus(status));
      if ((nBytes1_ != 3) || (nBytes2_ != 1))
        throw new ApplicationException(USBNERROR);
    }
    /// <summary>
    /// Sends n and returns the one-byte reply.
    /// </summary>
    public Byte ReadPipeFrequencyAgility(Byte n)
    {
      pBuf_[0] = 0x15;
      pBuf_[1] = n;
      Int32 status;
      usbxDevice_.FlushBuffers();
      nBytes1_ = nBytes2_ = 0;
      status = usbxDevice_.Write(pBuf_, 2, out nBytes1_);
      if ((nBytes1_ == 2) && (status == 0))
      {
        WaitRx(1);
        status = usbxDevice_.Read(pBuf_, 1, out nBytes2_);
      }
      if (status != 0)
        throw new ApplicationException(GetStatus(status));
      if ((nBytes1_ != 2) || (nBytes2_ != 1))
        throw new ApplicationException(USBNERROR);
      return pBuf_[0];
    }
    /// <summary>
    /// 17-byte frame: command followed by the first 16 bytes of chTable. A shorter chTable makes
    /// Array.Copy throw before anything is sent.
    /// </summary>
    public void WriteChannelTable(Byte[] chTable)
    {
      pBuf_[0] = 0x16;
      Array.Copy(chTable, 0, pBuf_, 1, 16);
      Int32 status;
      usbxDevice_.FlushBuffers();
      nBytes1_ = nBytes2_ = 0;
      status = usbxDevice_.Write(pBuf_, 17, out nBytes1_);
      if ((nBytes1_ == 17) && (status == 0))
      {
        WaitRx(1);
        status = usbxDevice_.Read(pBuf_, 1, out nBytes2_);
      }
      if (status != 0)
        throw new ApplicationException(GetStatus(status));
      if ((nBytes1_ != 17) || (nBytes2_ != 1))
        throw new ApplicationException(USBNERROR);
    }
    /// <summary>
    /// The 16-byte reply goes directly into chTable, which must hold at least 16 bytes.
    /// </summary>
    public void ReadChannelTable(Byte[] chTable)
    {
      pBuf_[0] = 0x17;
      usbxDevice_.FlushBuffers();
      Int32 status;
      nBytes1_ = nBytes2_ = 0;
      status = usbxDevice_.Write(pBuf_, 1, out nBytes1_);
      if ((nBytes1_ == 1) && (status == 0))
      {
        WaitRx(16);
        status = usbxDevice_.Read(chTable, 16, out nBytes2_);
      }
      if (status != 0)
        throw new ApplicationException(GetStatus(status));
      if ((nBytes1_ != 1) || (nBytes2_ != 16))
        throw new ApplicationException(USBNERROR);
    }
    /// <summary>
    /// Variable-length frame of command, n, then n payload bytes, so n + 2 bytes are sent; n = 10
    /// sends 12. Because pBuf_ holds 64, n above 62 makes Array.Copy throw, as does a payload
    /// shorter than n. The 2u keeps the length unsigned for Write.
    /// </summary>
    public void WriteTxPayload(Byte[] payload, Byte n)
    {
      pBuf_[0] = 0x18;
      pBuf_[1] = n;
      Array.Copy(payload, 0, pBuf_, 2, n);
      usbxDevice_.FlushBuffers();
      Int32 status;
      nBytes1_ = nBytes2_ = 0;
      status = usbxDevice_.Write(pBuf_, n + 2u, out nBytes1_);
      if ((nBytes1_ == (n + 2)) && (status == 0))
      {
        WaitRx(1);
        status = usbxDevice_.Read(pBuf_, 1, out nBytes2_);
      }
      if (status != 0)
        throw new ApplicationException(GetStatus(status));
      if ((nBytes1_ != (n + 2)) || (nBytes2_ != 1))
        throw new ApplicationException(USBNERROR);
    }
    /// <summary>
    /// Two-byte frame of command and b, acknowledged by one discarded byte.
    /// </summary>
    public void StartCommunicationMode(Byte b)
    {
      pBuf_[0] = 0x19;
      pBuf_[1] = b;
      usbxDevice_.FlushBuffers();
      Int32 status;
      nBytes1_ = nBytes2_ = 0;
      status = usbxDevice_.Write(pBuf_, 2, out nBytes1_);
      if ((nBytes1_ == 2) && (status == 0))
      {
        WaitRx(1);
        status = usbxDevice_.Read(pBuf_, 1, out nBytes2_);
      }
      if (status != 0)
        throw new ApplicationException(GetStatus(status));
      if ((nBytes1_ != 2) || (nBytes2_ != 1))
        throw new ApplicationException(USBNERROR);
    }
    /// <summary>
    /// Same two-byte, high-byte-first decoding as FirmwareVersion, under a different command code.
    /// </summary>
    public UInt32 ReadTemperature()
    {
      pBuf_[0] = 0x1A;
      Int32 status;
      usbxDevice_.FlushBuffers();
      nBytes1_ = nBytes2_ = 0;
      status = usbxDevice_.Write(pBuf_, 1, out nBytes1_);
      if ((nBytes1_ == 1) && (status == 0))
      {
        WaitRx(2);
        status = usbxDevice_.Read(pBuf_, 2, out nBytes2_);
      }
      if (status != 0)
        throw new ApplicationException(GetStatus(status));
      if ((nBytes1_ != 1) || (nBytes2_ != 2))
        throw new ApplicationException(USBNERROR);
      return (UInt32)((0x100*pBuf_[0]) + pBuf_[1]);
    }
    /// <summary>
    /// Same request and decoding as ReadTemperature with its own command code: reply 0x0C, 0x80
    /// gives 3200.
    /// </summary>
    public UInt32 ReadVoltage()
    {
      pBuf_[0] = 0x1B;
      Int32 status;
      usbxDevice_.FlushBuffers();
      nBytes1_ = nBytes2_ = 0;
      status = usbxDevice_.Write(pBuf_, 1, out nBytes1_);
      if ((nBytes1_ == 1) && (status == 0))
      {
        WaitRx(2);
        status = usbxDevice_.Read(pBuf_, 2, out nBytes2_);
      }
      if (status != 0)
        throw new ApplicationException(GetStatus(status));
      if ((nBytes1_ != 1) || (nBytes2_ != 2))
        throw new ApplicationException(USBNERROR);
      return (UInt32)((0x100*pBuf_[0]) + pBuf_[1]);
    }
    /// <summary>
    /// Two-byte frame of command and n, with a one-byte acknowledgement.
    /// </summary>
    public void EnterTestMode(Byte n)
    {
      pBuf_[0] = 0x1C;
      pBuf_[1] = n;
      usbxDevice_.FlushBuffers();
      Int32 status;
      nBytes1_ = nBytes2_ = 0;
      status = usbxDevice_.Write(pBuf_, 2, out nBytes1_);
      if ((nBytes1_ == 2) && (status == 0))
      {
        WaitRx(1);
        status = usbxDevice_.Read(pBuf_, 1, out nBytes2_);
      }
      if (status != 0)
        throw new ApplicationException(GetStatus(status));
      if ((nBytes1_ != 2) || (nBytes2_ != 1))
        throw new ApplicationException(USBNERROR);
    }
    /// <summary>
    /// Works in two stages. The first reply byte is a length l; when it is nonzero, the method
    /// waits for and reads l + 1 more bytes into rxBuf but still returns l. With l = 5, six bytes
    /// are read and 5 is returned. rxBuf must hold l + 1 bytes, up to 256, and l = 0 leaves rxBuf
    /// untouched.
    /// </summary>
    public UInt32 ReadRxData(Byte[] rxBuf)
    {
      pBuf_[0] = 0x1D;
      Int32 status;
      usbxDevice_.FlushBuffers();
      nBytes1_ = nBytes2_ = 0;
      status = usbxDevice_.Write(pBuf_, 1, out nBytes1_);
      if ((nBytes1_ == 1) && (status == 0))
      {
        WaitRx(1);
        status = usbxDevice_.Read(pBuf_, 1, out nBytes2_);
      }
      if (status != 0)
        throw new ApplicationException(GetStatus(status));
      if ((nBytes1_ != 1) || (nBytes2_ != 1))
        throw new ApplicationException(USBNERROR);
      UInt32 l = pBuf_[0];
      if (l != 0)
      {
        // Reset so the count check below sees only the second read.
        nBytes2_ = 0;
        WaitRx(l + 1);
        status = usbxDevice_.Read(rxBuf, l + 1, out nBytes2_);
        if (status != 0)
          throw new ApplicationException(GetStatus(status));
        if (nBytes2_ != (l + 1))
          throw new ApplicationException(USBNERROR);
      }
      return l;
    }
    /// <summary>
    /// Like ReadRxData, except the second stage reads exactly l bytes into txPayload. The Byte cast
    /// loses nothing because l came from a single byte.
    /// </summary>
    public Byte ReadTxPayload(Byte[] txPayload)
    {
      pBuf_[0] = 0x1E;
      Int32 status;
      usbxDevice_.FlushBuffers();
      nBytes1_ = nBytes2_ = 0;
      status = usbxDevice_.Write(pBuf_, 1, out nBytes1_);
      if ((nBytes1_ == 1) && (status == 0))
      {
        WaitRx(1);
        status = usbxDevice_.Read(pBuf_, 1, out nBytes2_);
      }
      if (status != 0)
        throw new ApplicationException(GetStatus(status));
      if ((nBytes1_ != 1) || (nBytes2_ != 1))
        throw new ApplicationException(USBNERROR);
      UInt32 l = pBuf_[0];
      if (l != 0)
      {
        nBytes2_ = 0;
        WaitRx(l);
        status = usbxDevice_.Read(txPayload, l, out nBytes2_);
        if (status != 0)
          throw new ApplicationException(GetStatus(status));
        if (nBytes2_ != l)
          throw new ApplicationException(USBNERROR);
      }
      return (Byte)l;
    }
    /// <summary>
    /// Three-byte frame of command, p and n, with a discarded one-byte reply.
    /// </summary>
    public void WriteRxPayloadLength(Byte p, Byte n)
    {
      pBuf_[0] = 0x1F;
      pBuf_[1] = p;
      pBuf_[2] = n;
      usbxDevice_.FlushBuffers();
      Int32 status;
      nBytes1_ = nBytes2_ = 0;
      status = usbxDevice_.Write(pBuf_, 3, out nBytes1_);
      if ((nBytes1_ == 3) && (status == 0))
      {
        WaitRx(1);
        status = usbxDevice_.Read(pBuf_, 1, out nBytes2_);
      }
      if (status != 0)
        throw new ApplicationException(GetStatus(status));
      if ((nBytes1_ != 3) || (nBytes2_ != 1))
        throw new ApplicationException(USBNERROR);
    }
    /// <summary>
    /// Sends p and returns the one-byte reply.
    /// </summary>
    public Byte ReadRxPayloadLength(Byte p)
    {
      pBuf_[0] = 0x20;
      pBuf_[1] = p;
      Int32 status;
      usbxDevice_.FlushBuffers();
      nBytes1_ = nBytes2_ = 0;
      status = usbxDevice_.Write(pBuf_, 2, out nBytes1_);
      if ((nBytes1_ == 2) && (status == 0))
      {
        WaitRx(1);
        status = usbxDevice_.Read(pBuf_, 1, out nBytes2_);
      }
      if (status != 0)
        throw new ApplicationException(GetStatus(status));
      if ((nBytes1_ != 2) || (nBytes2_ != 1))
        throw new ApplicationException(USBNERROR);
      return pBuf_[0];
    }
    /// <summary>
    /// The Boolean is sent as 1 or 0 in byte 1.
    /// </summary>
    public void WriteFrequencyAgility(Boolean n)
    {
      pBuf_[0] = 0x21;
      if (n) pBuf_[1] = 0x1;
      else pBuf_[1] = 0x0;
      usbxDevice_.FlushBuffers();
      Int32 status;
      nBytes1_ = nBytes2_ = 0;
      status = usbxDevice_.Write(pBuf_, 2, out nBytes1_);
      if ((nBytes1_ == 2) && (status == 0))
      {
        WaitRx(1);
        status = usbxDevice_.Read(pBuf_, 1, out nBytes2_);
      }
      if (status != 0)
        throw new ApplicationException(GetStatus(status));
      if ((nBytes1_ != 2) || (nBytes2_ != 1))
        throw new ApplicationException(USBNERROR);
    }
    /// <summary>
    /// Any nonzero reply byte reads as true, so only a 0 reply gives false.
    /// </summary>
    public Boolean ReadFrequencyAgility()
    {
      pBuf_[0] = 0x22;
      Int32 status;
      usbxDevice_.FlushBuffers();
      nBytes1_ = nBytes2_ = 0;
      status = usbxDevice_.Write(pBuf_, 1, out nBytes1_);
      if ((nBytes1_ == 1) && (status == 0))
      {
        WaitRx(1);
        status = usbxDevice_.Read(pBuf_, 1, out nBytes2_);
      }
      if (status != 0)
        throw new ApplicationException(GetStatus(status));
      if ((nBytes1_ != 1) || (nBytes2_ != 1))
        throw new ApplicationException(USBNERROR);
      if (pBuf_[0] != 0) return true;
      return false;
    }
    /// <summary>
    /// One-byte command, acknowledged by a single discarded byte.
    /// </summary>
    public void UpdateDevice()
    {
      pBuf_[0] = 0x23;
      usbxDevice_.FlushBuffers();
      Int32 status;
      nBytes1_ = nBytes2_ = 0;
      status = usbxDevice_.Write(pBuf_, 1, out nBytes1_);
      if ((nBytes1_ == 1) && (status == 0))
      {
        WaitRx(1);
        status = usbxDevice_.Read(pBuf_, 1, out nBytes2_);
      }
      if (status != 0)
        throw new ApplicationException(GetStatus(status));
      if ((nBytes1_ != 1) || (nBytes2_ != 1))
        throw new ApplicationException(USBNERROR);
    }
    /// <summary>
    /// One-byte command with a one-byte acknowledgement; it mirrors StartCommunicationMode but
    /// sends no argument.
    /// </summary>
    public void StopCommunicationMode()
    {
      pBuf_[0] = 0x24;
      usbxDevice_.FlushBuffers();
      Int32 status;
      nBytes1_ = nBytes2_ = 0;
      status = usbxDevice_.Write(pBuf_, 1, out nBytes1_);
      if ((nBytes1_ == 1) && (status == 0))
      {
        WaitRx(1);
        status = usbxDevice_.Read(pBuf_, 1, out nBytes2_);
      }
      if (status != 0)
        throw new ApplicationException(GetStatus(status));
      if ((nBytes1_ != 1) || (nBytes2_ != 1))
        throw new ApplicationException(USBNERROR);
    }
    /// <summary>
    /// One-byte request, returning the single reply byte.
    /// </summary>
    public Byte ReadCommModeStatus()
    {
      pBuf_[0] = 0x25;
      Int32 status;
      usbxDevice_.FlushBuffers();
      nBytes1_ = nBytes2_ = 0;
      status = usbxDevice_.Write(pBuf_, 1, out nBytes1_);
      if ((nBytes1_ == 1) && (status == 0))
      {
        WaitRx(1);
        status = usbxDevice_.Read(pBuf_, 1, out nBytes2_);
      }
      if (status != 0)
        throw new ApplicationException(GetStatus(status));
      if ((nBytes1_ != 1) || (nBytes2_ != 1))
        throw new ApplicationException(USBNERROR);
      return pBuf_[0];
    }
    /// <summary>
    /// Reads a four-byte reply: e from byte 0, ch from byte 1, and t from bytes 2 and 3 high byte
    /// first, so 0x03, 0xE8 gives t = 1000. The ref outputs are set only after all checks pass.
    /// </summary>
    public void ReadLinkStatus(ref Byte e, ref Byte ch, ref UInt32 t)
    {
      pBuf_[0] = 0x26;
      Int32 status;
      usbxDevice_.FlushBuffers();
      nBytes1_ = nBytes2_ = 0;
      status = usbxDevice_.Write(pBuf_, 1, out nBytes1_);
      if ((nBytes1_ == 1) && (status == 0))
      {
        WaitRx(4);
        status = usbxDevice_.Read(pBuf_, 4, out nBytes2_);
      }
      if (status != 0)
        throw new ApplicationException(GetStatus(status));
      if ((nBytes1_ != 1) || (nBytes2_ != 4))
        throw new ApplicationException(USBNERROR);
      e = pBuf_[0];
      ch = pBuf_[1];
      t = (UInt32)((0x100*pBuf_[2]) + pBuf_[3]);
    }
    /// <summary>
    /// Sends no command, does not flush and does not wait. It reads four bytes from what the device
    /// has already queued and decodes them like ReadLinkStatus. nBytes1_ holds the read count here,
    /// and anything other than four bytes throws.
    /// </summary>
    public void ReadLinkStatusNC(ref Byte e, ref Byte ch, ref UInt32 t)
    {
      Int32 status;
      status = usbxDevice_.Read(pBuf_, 4, out nBytes1_);
      if (status != 0)
        throw new ApplicationException(GetStatus(status));
      if (nBytes1_ != 4)
        throw new ApplicationException(USBNERROR);
      e = pBuf_[0];
      ch = pBuf_[1];
      t = (UInt32)((0x100*pBuf_[2]) + pBuf_[3]);
    }
  }
}
