SELECT VLF_ComputerName, VLF_VirusName FROM tb_VirusLog
