-- Prepares an empty database for Lemoon: full-text search and its catalog.
EXEC sp_fulltext_database 'enable'
GO
CREATE FULLTEXT CATALOG Lemoon AS DEFAULT
GO
