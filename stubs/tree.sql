-- Stand-in for the host's family tree file: the tables that the plug-in and the host stand-in read.
-- SyncID links a record to an online copy of the tree; it is null when the record has no such link.
CREATE TABLE Person(ID INTEGER PRIMARY KEY, Surname, Forename, Sex, SyncID);
CREATE TABLE Fact(ID INTEGER PRIMARY KEY, PersonID, Type, Date, Place, Preferred INTEGER, SyncID);
-- One citation a row.
CREATE TABLE Source(ID INTEGER PRIMARY KEY, Title, Page, SyncID);
CREATE TABLE Relationships(ID INTEGER PRIMARY KEY, PrimaryID, SecondaryID, Nature INTEGER, Status INTEGER);
CREATE TABLE Media(ID INTEGER PRIMARY KEY, File);
-- OwnerType is the owner's table: Person, Fact, Source or Relationships.
CREATE TABLE MediaLink(MediaID, OwnerType, OwnerID);
