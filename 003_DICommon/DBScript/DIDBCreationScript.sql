-- Creates the dataimporter schema used by DbAccess.
-- DbAccess.CreateDatabaseAndTables runs this whole file as one command on a connection opened
-- without a database, so the file creates the schema and selects it itself.
-- Table names are lower case: the server is expected to run with lower_case_table_names=1.

CREATE DATABASE IF NOT EXISTS dataimporter DEFAULT CHARACTER SET utf8;
USE dataimporter;

CREATE TABLE IF NOT EXISTS configuration (
  Config_Id int(11) NOT NULL AUTO_INCREMENT,
  Config_Name varchar(255) NOT NULL,
  Config_Type int(11) NOT NULL,
  Config_SerializedConfig longblob NOT NULL,
  Config_FileData longblob DEFAULT NULL,
  PRIMARY KEY (Config_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS import (
  Imp_Id int(11) NOT NULL AUTO_INCREMENT,
  Imp_Name varchar(255) DEFAULT NULL,
  Imp_StartDate datetime DEFAULT NULL,
  Imp_EndDate datetime DEFAULT NULL,
  Imp_Status int(11) DEFAULT NULL,
  Configuration_Config_Id int(11) NOT NULL,
  Imp_Extra varchar(200) DEFAULT NULL,
  PRIMARY KEY (Imp_Id),
  FOREIGN KEY (Configuration_Config_Id) REFERENCES configuration (Config_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS filingcategory (
  FC_Id int(11) NOT NULL AUTO_INCREMENT,
  FC_IdDMS varchar(255) DEFAULT NULL,
  Import_Imp_Id int(11) NOT NULL,
  PRIMARY KEY (FC_Id),
  FOREIGN KEY (Import_Imp_Id) REFERENCES import (Imp_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS mapping_filingcategory (
  FilingCategory_FC_IdSource int(11) NOT NULL,
  FilingCategory_FC_IdPortal int(11) NOT NULL,
  PRIMARY KEY (FilingCategory_FC_IdSource),
  FOREIGN KEY (FilingCategory_FC_IdSource) REFERENCES filingcategory (FC_Id),
  FOREIGN KEY (FilingCategory_FC_IdPortal) REFERENCES filingcategory (FC_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS metadata (
  Meta_Id int(11) NOT NULL AUTO_INCREMENT,
  Meta_IdDMS varchar(255) DEFAULT NULL,
  FilingCategory_FC_Id int(11) NOT NULL,
  Meta_IsMandatory tinyint(1) DEFAULT NULL,
  Meta_XPath text DEFAULT NULL,
  Import_Imp_Id int(11) NOT NULL,
  MetadataType_Metat_Id int(11) DEFAULT NULL,
  PRIMARY KEY (Meta_Id),
  FOREIGN KEY (FilingCategory_FC_Id) REFERENCES filingcategory (FC_Id),
  FOREIGN KEY (Import_Imp_Id) REFERENCES import (Imp_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS metadata_setting (
  Meta_Id int(11) NOT NULL AUTO_INCREMENT,
  Meta_DateFormat varchar(200) DEFAULT NULL,
  Meta_DecimalSeparator varchar(200) DEFAULT NULL,
  Meta_GroupNumeric varchar(200) DEFAULT NULL,
  PRIMARY KEY (Meta_Id),
  FOREIGN KEY (Meta_Id) REFERENCES metadata (Meta_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS mapping_metadata (
  Metadata_Meta_IdSource int(11) NOT NULL,
  Metadata_Meta_IdPortal int(11) NOT NULL,
  PRIMARY KEY (Metadata_Meta_IdSource),
  FOREIGN KEY (Metadata_Meta_IdSource) REFERENCES metadata (Meta_Id),
  FOREIGN KEY (Metadata_Meta_IdPortal) REFERENCES metadata (Meta_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS document (
  Doc_Id int(11) NOT NULL AUTO_INCREMENT,
  Document_Doc_IdParent int(11) DEFAULT NULL,
  Doc_IdSource varchar(255) DEFAULT NULL,
  Doc_Path text DEFAULT NULL,
  Doc_Name text DEFAULT NULL,
  Doc_Extension varchar(255) DEFAULT NULL,
  Doc_VersionNumber int(11) DEFAULT NULL,
  Doc_CreationDate datetime DEFAULT NULL,
  Doc_ModificationDate datetime DEFAULT NULL,
  FilingCategory_FC_IdSource int(11) DEFAULT NULL,
  Doc_ImportStatusId int(11) DEFAULT NULL,
  Doc_ImportDate datetime DEFAULT NULL,
  Import_Imp_Id int(11) NOT NULL,
  Doc_IdPortal int(11) DEFAULT NULL,
  Doc_Description text DEFAULT NULL,
  PRIMARY KEY (Doc_Id),
  KEY (Doc_IdSource),
  FOREIGN KEY (Document_Doc_IdParent) REFERENCES document (Doc_Id),
  FOREIGN KEY (Import_Imp_Id) REFERENCES import (Imp_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS document_metadata (
  Document_Doc_Id int(11) NOT NULL,
  Metadata_Meta_Id int(11) NOT NULL,
  Meta_StringValue text DEFAULT NULL,
  Meta_DateValue datetime DEFAULT NULL,
  Meta_NumberValue decimal(30,10) DEFAULT NULL,
  PRIMARY KEY (Document_Doc_Id, Metadata_Meta_Id),
  FOREIGN KEY (Document_Doc_Id) REFERENCES document (Doc_Id),
  FOREIGN KEY (Metadata_Meta_Id) REFERENCES metadata (Meta_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS document_comment (
  Comment_Id int(11) NOT NULL AUTO_INCREMENT,
  Document_Doc_Id int(11) NOT NULL,
  Comment text DEFAULT NULL,
  PRIMARY KEY (Comment_Id),
  FOREIGN KEY (Document_Doc_Id) REFERENCES document (Doc_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;

CREATE TABLE IF NOT EXISTS document_errormessage (
  Err_Id int(11) NOT NULL AUTO_INCREMENT,
  Document_Doc_Id int(11) NOT NULL,
  Err_Message text DEFAULT NULL,
  Err_Date datetime DEFAULT NULL,
  PRIMARY KEY (Err_Id),
  FOREIGN KEY (Document_Doc_Id) REFERENCES document (Doc_Id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8;
