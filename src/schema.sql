-- The two tables that anula_1_cae_vencido reads and writes. Both SQL Server and SQLite take this.
CREATE TABLE [CAES] (
   [EmpresaId] decimal(10) NOT NULL,
   [CAERucE] decimal(12) NOT NULL,
   [CAETCFE] smallint NOT NULL,
   [CAESerie] char(50) NOT NULL,
   [CAEDNro] int NOT NULL,
   [CAEFVD] datetime NOT NULL,
   [CAEUAS] int NOT NULL,
   [CAEHNro] int NOT NULL,
   PRIMARY KEY ([EmpresaId], [CAERucE], [CAETCFE], [CAESerie], [CAEDNro])
);

CREATE TABLE [CAESCAESUtilizados] (
   [EmpresaId] decimal(10) NOT NULL,
   [CAERucE] decimal(12) NOT NULL,
   [CAETCFE] smallint NOT NULL,
   [CAESerie] char(50) NOT NULL,
   [CAEDNro] int NOT NULL,
   [CAEUtilizadoFecha] datetime NOT NULL,
   [CAEUtilizadoNro] int NOT NULL,
   [CAEUtilizadoEstado] char(1) NOT NULL,
   [CAEUtilizadoSincronizado] bit NULL,
   PRIMARY KEY ([EmpresaId], [CAERucE], [CAETCFE], [CAESerie], [CAEDNro], [CAEUtilizadoNro])
);
