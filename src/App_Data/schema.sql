-- Tables of the construction diary site (SQL Server, T-SQL).
-- Dates are datetime, flags are bit; columns the code may fill with DBNull are NULL.

CREATE TABLE [users] (
    [id] INT IDENTITY(1,1) PRIMARY KEY,
    [first_name] nvarchar(50) NOT NULL,
    [last_name] nvarchar(50) NOT NULL,
    [degree_prefix] nvarchar(50) NULL,
    [degree_append] nvarchar(50) NULL,
    [email] nvarchar(50) NOT NULL,
    [password] nvarchar(64) NOT NULL,
    [salt] nvarchar(200) NOT NULL,
    [email_confirmed] bit NOT NULL,
    [email_token] nvarchar(100) NOT NULL
);

CREATE TABLE [Diaries] (
    [id] INT IDENTITY(1,1) PRIMARY KEY,
    [owner] int NOT NULL,
    [created] datetime NOT NULL,
    [closed] bit NOT NULL,
    [name] nvarchar(max) NOT NULL,
    [region] nvarchar(max) NOT NULL,
    [village] nvarchar(max) NOT NULL,
    [cadastral] nvarchar(max) NOT NULL
);

CREATE TABLE [Diary_details] (
    [id] INT IDENTITY(1,1) PRIMARY KEY,
    [diary_id] int NOT NULL,
    [initial] bit NOT NULL,
    [changed] bit NOT NULL,
    [datetime] datetime NOT NULL,
    [key] nvarchar(max) NOT NULL,
    [value] nvarchar(max) NOT NULL,
    [phone] nvarchar(max) NULL,
    [value_extended] nvarchar(max) NULL,
    [old_value] nvarchar(max) NULL,
    [old_phone] nvarchar(max) NULL,
    [old_value_extended] nvarchar(max) NULL
);

CREATE TABLE [Diary_records] (
    [id] INT IDENTITY(1,1) PRIMARY KEY,
    [diary_id] int NOT NULL,
    [datetime] datetime NOT NULL,
    [posted] datetime NOT NULL,
    [text] nvarchar(max) NOT NULL,
    [text_signed] varbinary(max) NOT NULL,
    [signature_name] nvarchar(max) NOT NULL,
    [signature_key] nvarchar(max) NOT NULL
);

CREATE TABLE [Diary_stamps] (
    [id] INT IDENTITY(1,1) PRIMARY KEY,
    [diary_id] int NOT NULL,
    [filename] nvarchar(max) NOT NULL,
    [image] varbinary(max) NOT NULL,
    [type] nvarchar(100) NOT NULL
);

CREATE TABLE [Diary_views] (
    [id] INT IDENTITY(1,1) PRIMARY KEY,
    [user_id] int NOT NULL,
    [diary_id] int NOT NULL
);
